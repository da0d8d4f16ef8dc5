/*
 * Keeps an index of trace files in a SQL Server database and reads traces back from it. NewBase
 * creates the database with a Files table and a Headers table whose extra columns come from the
 * BaseFields entries of cgs. AddOneFile and AddOneTrace insert Headers rows that hold a file id
 * and the byte offset of a trace. The query methods turn a SQL condition into FilePos_Stru rows,
 * then pass each file name and offset to sy.GetOneTracePos to get Trass objects. Most methods
 * rebuild ConnStr from Serv_Name and Base_Name, open their own connection and wait on each
 * Begin/End call, while arrPos, arrFileNames and the line lists carry state between calls.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using System.Diagnostics;
using System.Data.SqlClient;

namespace LanveRa
{
    public class Base : UserControl
    {
        /// <summary>
        /// Set to the file name each time GetOneLineTrass or GetOnePV calls sy.GetFormat for a new
        /// file, so after a GetFormat failure it holds the file that was being opened.
        /// </summary>
        public string FileNameForAnomal;
        /// <summary>
        /// A 3600-byte copy of sy.FileHeaderBytes. GetOneLineTrass, GetNextTtrace, GetNextTrasBuf
        /// and GetOnePV fill it only while it is null, from the first file they touch, while
        /// GetOneTrace overwrites it each time it calls GetFormat; setting it to null makes the
        /// next reader take it again.
        /// </summary>
        public byte[] FileHeaderBytes;
        /// <summary>
        /// Server name, set by GetListServ or by the caller. NewBase and GetFileNamesFromBase
        /// refuse to run while it is empty, and it is placed verbatim after Data Source= in every
        /// connection string.
        /// </summary>
        public string Serv_Name;
        /// <summary>
        /// Database name placed after Database= in most connection strings. NewBase sets it before
        /// the database is created, so it holds the new name even if CREATE DATABASE fails.
        /// </summary>
        public string Base_Name;
        /// <summary>
        /// The connection string built last. GetFileList, GetOneLine, GetOneLineTrass, GetOffsets,
        /// GetMaxMinCoord and GetNtrasInOneBin use it as it stands and return early when it is
        /// empty, so another method must have built it first; after DeleteBase it names the master
        /// database.
        /// </summary>
        public string ConnStr = "";
        /// <summary>
        /// Supplies the column names m_Base_wd1, m_Base_wd2, m_WdX and m_WdY and the filter text
        /// m_Limit that are pasted into SQL. Only GetArrFilePos assigns it, from cgs.param; the
        /// other methods that read it expect it to be set already.
        /// </summary>
        public ParamView param2;
        /// <summary>
        /// FORMAT is overwritten by many methods below with the format number of the last file or
        /// Files row they read, so it reflects whichever call ran most recently.
        /// </summary>
        public int CrossNum = 0, FORMAT = 0;
        /// <summary>
        /// Name of a Headers column that BaseToFile adds as its third selected column and stores in
        /// FilePos_Stru.CrossN.
        /// </summary>
        public string FieldCrossNum;
        /// <summary>
        /// Filled by GetListServ; it is not cleared there, so repeated calls append the same names
        /// again.
        /// </summary>
        public ArrayList list_Serv = new ArrayList();
        public ArrayList list_Bases = new ArrayList();
        /// <summary>
        /// Staging list of FilePos_Stru rows. BaseToFile, GetOneLineTrass, GetArrFilePos and
        /// GetOnePV append to it without clearing first; all but GetArrFilePos clear it after
        /// reading the traces, while GetArrFilePos leaves it filled for GetNextTtrace and
        /// GetNextTrasBuf to index by position.
        /// </summary>
        public ArrayList arrPos = new ArrayList();
        /// <summary>
        /// Names of the Headers columns from the third column on, rebuilt by each GetRowStruct
        /// call.
        /// </summary>
        public ArrayList CurrBaseFields = new ArrayList();
        /// <summary>
        /// Shared by two uses: getXYArr appends LineXY_Stru entries to it, while GetOneOffset, when
        /// it is empty, replaces it with the sorted distinct numbers from GetXYBins and casts each
        /// entry to int. Free clears it.
        /// </summary>
        public ArrayList arrXY = new ArrayList();
        /// <summary>
        /// Cache of FileBase_Stru rows from the Files table. GetFileList appends to it and is
        /// called only when it is empty; GetIdName and GetFormatById search it, so both return
        /// their not-found value until it is loaded.
        /// </summary>
        public ArrayList arrFileNames = new ArrayList();
        /// <summary>
        /// arrLinesIn and arrLinesCross receive LineStru entries when GetLines appends to them, but
        /// GetNextTrasBuf replaces an empty one with plain ints from GetLinesNum and casts its
        /// entries with (int), so for that method they must hold numbers.
        /// </summary>
        public ArrayList arrLinesIn = new ArrayList();
        public ArrayList arrLinesCross = new ArrayList();
        /// <summary>
        /// Names of the optional Headers columns that NewBase created, in config order. AddOneFile
        /// copies exactly these header values into each new row, so it relies on NewBase having run
        /// on this same instance.
        /// </summary>
        private ArrayList Base_Headers_Names = new ArrayList();
        /// <summary>
        /// Configuration object: arrConfigValues feeds NewBase and GetRowStruct, segystru is handed
        /// on to sy, param becomes param2, Gpar holds the bin grid for RecountBins, and LogSave
        /// records errors in GetCountZap.
        /// </summary>
        public MyConfid cgs;
        /// <summary>
        /// One instance serves every read. The methods below reset its BinHeader and BinHeaderLen
        /// whenever they move to a different file id, and they treat a BinHeaderLen of 0 as the
        /// signal to call GetFormat for the current file.
        /// </summary>
        public SegyFile sy = new SegyFile();
        private BaseFieldsStruct bfs;
        /// <summary>
        /// Result of GetRowStruct, fetched on the first AddOneFile or AddOneTrace call and kept
        /// afterwards.
        /// </summary>
        private ArrayList arrRowStru;
        public IntPtr Dial_HDD;
        /// <summary>
        /// Set by GetNextTrasBuf to the two grid numbers of the trace at the centre of the
        /// requested block.
        /// </summary>
        public int Cur_wd1, Cur_wd2;

        private System.ComponentModel.IContainer components = null;

        public Base()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        /// <summary>
        /// Fills list_Serv with server\instance names and picks Serv_Name. Within each row the
        /// ServerName column sets ns, and the InstanceName column, which follows it in the
        /// enumerator's table, appends a backslash and the instance, so server HOST with instance
        /// SQLEXPRESS gives HOST\SQLEXPRESS. A name is kept only if its upper-case form contains
        /// SQL. (local)\SQLEXPRESS is added unconditionally, so the list is not empty when the
        /// first sorted entry is taken.
        /// </summary>
        [STAThreadAttribute]
        public void GetListServ()
        {
            string ns = "";
            System.Data.Sql.SqlDataSourceEnumerator instance = System.Data.Sql.SqlDataSourceEnumerator.Instance;
            DataTable dataTable = instance.GetDataSources();

            foreach (DataRow dr in dataTable.Rows)
            {
                foreach (DataColumn column in dataTable.Columns)
                {
                    if (column.ColumnName == "InstanceName")
                    {
                        ns += "\\";
                        ns += dr[column].ToString();
                        if (ns.ToUpper().Contains("SQL"))
                        {
                            list_Serv.Add(ns);
                        }
                    }
                    if (column.ColumnName == "ServerName")
                    {
                        ns = dr[column].ToString();
                    }
                }

            }

            ns = "(local)\\SQLEXPRESS";
            list_Serv.Add(ns);
            // Sort uses the default string comparison, so Serv_Name becomes the alphabetically
            // first entry, not necessarily a server found by the enumeration.
            list_Serv.Sort();
            Serv_Name = (string)list_Serv[0];
        }

        /// <summary>
        /// Loads the coordinates and both grid numbers of every Headers row into arrXY, after first
        /// trying to index the two grid-number columns. Each CREATE INDEX runs in its own try, so
        /// an index that already exists only raises a SqlException that is dropped, and the select
        /// still runs. Rows are appended to arrXY, which is not cleared here.
        /// </summary>
        public void getXYArr()
        {
            LineXY_Stru entry = new LineXY_Stru();
            // Asynchronous Processing=true enables the BeginExecute calls used below in
            // System.Data.SqlClient; Connection Timeout is counted in seconds.
            ConnStr = "Integrated Security=true;Asynchronous Processing=true;Data Source="
                    + Serv_Name + ";Database = " + Base_Name +
                    ";Connection Timeout=1000";
            SqlConnection oConn = new SqlConnection(ConnStr);
            if (oConn == null) return;

            try
            {
                oConn.Open();
                try
                {
                    // The index name is IX_wd followed by the column name, so a column called Xbin
                    // gets IX_wdXbin. GetLines and GetPVPPnums build the same name, so their later
                    // attempts raise a SqlException that is caught and ignored.
                    string sql = string.Format("CREATE INDEX IX_wd{0} ON Headers ({0})", param2.m_Base_wd1);
                    SqlCommand command = new SqlCommand(sql, oConn);
                    IAsyncResult result = command.BeginExecuteNonQuery();
                    // Polls every 100 ms until the command finishes; EndExecuteNonQuery then
                    // rethrows any server error into the catch below.
                    while (!result.IsCompleted)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    command.EndExecuteNonQuery(result);
                }
                catch (SqlException SQLexc)
                {
                    string err = "Error Index" + SQLexc.ToString();
                }
                try
                {
                    string sql = string.Format("CREATE INDEX IX_wd{0} ON Headers ({0})", param2.m_Base_wd2);
                    SqlCommand command = new SqlCommand(sql, oConn);
                    IAsyncResult result = command.BeginExecuteNonQuery();
                    while (!result.IsCompleted)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    command.EndExecuteNonQuery(result);
                }
                catch (SqlException SQLexc)
                {
                    string err = "Error Index" + SQLexc.ToString();
                }
                // The reads below depend on this column order: m_WdX, m_WdY, then the two
                // grid-number columns.
                string sSQL = "SELECT " + param2.m_WdX + "," + param2.m_WdY + ","
               + param2.m_Base_wd1 + "," + param2.m_Base_wd2 + " FROM Headers";

                SqlCommand oCmd = new SqlCommand(sSQL, oConn);
                IAsyncResult oResult = oCmd.BeginExecuteReader();
                oResult.AsyncWaitHandle.WaitOne();
                SqlDataReader oReader = oCmd.EndExecuteReader(oResult);
                while (oReader.Read())
                {
                    // The first selected column (m_WdX) goes into poi.Y and the second (m_WdY)
                    // into poi.X. GetInt32 requires both to be non-null int columns.
                    entry.poi.Y = (int)oReader.GetInt32(0);
                    entry.poi.X = (int)oReader.GetInt32(1);

                    // Going through ToString lets smallint and int columns both convert. A NULL
                    // gives an empty string, and a fractional value such as 12.5 gives text that
                    // Convert.ToInt32 rejects; both throw a FormatException into the outer catch.
                    entry.Num1 = Convert.ToInt32((oReader.GetValue(2)).ToString());
                    entry.Num2 = Convert.ToInt32((oReader.GetValue(3)).ToString());
                    arrXY.Add(entry);
                }
                oCmd.Cancel();
                oReader.Close();
                oReader.Dispose();
                oCmd.Dispose();

                oConn.Close();
                oConn.Dispose();
            }
            catch (Exception Exc)
            {
                // Any failure, including a failed open, ends here with the full exception text in
                // a message box; rows read before the failure stay in arrXY.
                string caption = "Error Detected in getWdArr";
                MessageBoxButtons btn = MessageBoxButtons.OK;
                DialogResult dlg = MessageBox.Show(Exc.ToString(), caption, btn);
            }
        }

        /// <summary>
        /// Appends every Files row to arrFileNames as id, name and format, reading the columns by
        /// position in the order NewBase created them (file_id, file_name, file_format). It uses
        /// ConnStr as already built and opens the connection outside the try, so a failed open
        /// propagates to the caller. FORMAT is left at the format of the last row.
        /// </summary>
        private void GetFileList()
        {
            FileBase_Stru fbs = new FileBase_Stru();
            if (ConnStr.Length == 0) return;

            SqlConnection oConn = new SqlConnection(ConnStr);
            if (oConn == null) return;
            oConn.Open();
            try
            {
                String sSQL = "SELECT * FROM Files";
                SqlCommand oCmd = new SqlCommand(sSQL, oConn);
                IAsyncResult oResult = oCmd.BeginExecuteReader();
                oResult.AsyncWaitHandle.WaitOne();
                SqlDataReader oReader = oCmd.EndExecuteReader(oResult);
                while (oReader.Read())
                {
                    fbs.id = oReader.GetInt32(0);
                    fbs.name = oReader.GetString(1);
                    fbs.format = oReader.GetInt32(2);
                    arrFileNames.Add(fbs);
                    FORMAT = fbs.format;

                }
                oCmd.Cancel();
                oReader.Close();
                oReader.Dispose();
                oCmd.Dispose();
                oConn.Close();
                oConn.Dispose();
            }
            catch (Exception Exc)
            {
                string caption = "Error Detected in GetFileList";
                MessageBoxButtons btn = MessageBoxButtons.OK;
                DialogResult dlg = MessageBox.Show(Exc.ToString(), caption, btn);

            }
        }

        /// <summary>
        /// Linear search of arrFileNames for the name of a file id; returns null when the id is
        /// missing or the cache is still empty.
        /// </summary>
        private string GetIdName(int id)
        {
            FileBase_Stru fbs = new FileBase_Stru();
            foreach (FileBase_Stru fb in arrFileNames)
            {
                if (fb.id == id)
                {
                    return fb.name;
                }
            }
            return null;
        }

        /// <summary>
        /// Works like GetIdName but returns the format, and also copies it into FORMAT when the id
        /// is found; an unknown id returns 0 and leaves FORMAT untouched.
        /// </summary>
        private int GetFormatById(int id)
        {
            FileBase_Stru fbs = new FileBase_Stru();
            foreach (FileBase_Stru fb in arrFileNames)
            {
                if (fb.id == id)
                {
                    FORMAT = fb.format;
                    return fb.format;
                }
            }
            return 0;
        }

        /// <summary>
        /// Writes the traces chosen by a SQL tail into a single output file. comm is pasted after
        /// FROM Headers, so it may hold WHERE and ORDER BY clauses, and the order of its rows
        /// becomes the order of the traces in the output. The output file is created, replacing any
        /// existing one, before anything is queried, so every error path leaves an empty or partly
        /// written file behind.
        /// </summary>
        public void BaseToFile(string name, string comm)
        {
            FilePos_Stru pos = new FilePos_Stru();
            int id = -1;
            StreamWriter strm = new StreamWriter(name);
            // Rebuilt from Serv_Name and Base_Name so that GetFileList below reads this database.
            ConnStr = "Integrated Security=true;Asynchronous Processing=true;Data Source="
                    + Serv_Name + ";Database = " + Base_Name +
                    ";Connection Timeout=1000";
            // Each row's file_id has to be resolved to a file name, so the cache is loaded first
            // if it is empty.
            if (arrFileNames.Count == 0)
            {
                GetFileList();
            }

            SqlConnection oConn = new SqlConnection(ConnStr);
            if (oConn == null) return;
            oConn.Open();
            try
            {
                String sSQL = "SELECT file_id, trace_offset, " + FieldCrossNum + " FROM Headers "
                      + comm;

                SqlCommand oCmd = new SqlCommand(sSQL, oConn);

                IAsyncResult oResult = oCmd.BeginExecuteReader();
                oResult.AsyncWaitHandle.WaitOne();
                SqlDataReader oReader = oCmd.EndExecuteReader(oResult);
                id = -1;
                while (oReader.Read())
                {
                    pos.id = oReader.GetInt32(0);
                    pos.pos = oReader.GetInt64(1);
                    // Convert.ToInt32 on the boxed value accepts smallint, int and real columns; a
                    // NULL throws InvalidCastException into the catch.
                    pos.CrossN = Convert.ToInt32(oReader.GetValue(2));
                    // GetIdName runs only when file_id differs from the previous row; other rows
                    // keep the name already held in pos. For ids 1, 1, 2, 1 the lookup happens on
                    // rows one, three and four, so rows grouped by file need fewer lookups.
                    if (pos.id != id)
                    {
                        id = pos.id;
                        pos.name = GetIdName(pos.id);
                    }
                    arrPos.Add(pos);
                }
                oCmd.Cancel();
                oReader.Close();
                oReader.Dispose();
                oCmd.Dispose();
                oConn.Close();
                oConn.Dispose();
            }
            catch (Exception Exc)
            {
                string caption = "Error Detected in BaseToFile";
                MessageBoxButtons btn = MessageBoxButtons.OK;
                DialogResult dlg = MessageBox.Show(Exc.ToString(), caption, btn);
                oConn.Close();
                // arrPos is appended to rather than replaced, so clearing it here keeps the
                // partial rows of a failed query out of the next call.
                arrPos.Clear();
                strm.Dispose();
                return;
            }
            // An empty result still leaves the newly created, empty output file on disk.
            if (arrPos.Count == 0)
            {
                string caption = "Error Detected in BaseToFile";
                string text = "No Traces, arrPos empty";
                MessageBoxButtons btn = MessageBoxButtons.OK;
                DialogResult dlg = MessageBox.Show(text, caption, btn);
                strm.Dispose();
                return;
            }
            IEnumerator myEnumerator = arrPos.GetEnumerator();
            id = -1;
            myEnumerator.MoveNext();
            pos = (FilePos_Stru)myEnumerator.Current;

            // Clearing the header state makes the first position trigger a GetFormat call.
            sy.BinHeader = null;
            sy.BinHeaderLen = 0;
            IEnumerator formatEnum = arrPos.GetEnumerator();
            id = -1;
            while (formatEnum.MoveNext())
            {
                pos = (FilePos_Stru)formatEnum.Current;
                // A new file id clears BinHeader and BinHeaderLen so that the check below calls
                // GetFormat for that file.
                if (id != pos.id)
                {
                    id = pos.id;
                    sy.BinHeaderLen = 0;
                    sy.BinHeader = null;
                }
                if (sy.BinHeaderLen == 0)
                {
                    // GetFormat is called with the file name stored for this row. A false result
                    // clears arrPos and stops, keeping whatever was already written.
                    bool rr = sy.GetFormat(pos.name);
                    if (rr == false)
                    {
                        string caption = "Error Detected in BaseToFile";
                        string text = "Can't GetFormat for file " + pos.name;
                        MessageBoxButtons btn = MessageBoxButtons.OK;
                        DialogResult dlg = MessageBox.Show(text, caption, btn);
                        arrPos.Clear();
                        strm.Dispose();
                        return;
                    }
                    // the file header goes once, at the start of the output
                    if (strm.BaseStream.Position == 0)
                    {
                        // SetWriteFormat runs before the header bytes are written, and the bytes
                        // taken are those of the first file read; later files contribute only
                        // their traces.
                        sy.SetWriteFormat();
                        strm.BaseStream.Write(sy.FileHeaderBytes, 0, 3600);
                    }
                }
                if (id != pos.id)
                {
                    id = pos.id;
                    sy.BinHeaderLen = 0;
                    sy.BinHeader = null;
                }

                // Each trace is read from its own file at the stored offset and written through
                // strm.BaseStream in sy.format.
                Trass tras = sy.GetOneTracePos(pos.name, pos.pos);
                FORMAT = sy.format;
                tras.Write(strm.BaseStream, sy.format);
            }
            // arrPos is emptied so the next query starts from an empty list.
            arrPos.Clear();
            strm.Dispose();
        }

        /// <summary>
        /// Drops the database named by Base_Name while connected to master, because SQL Server will
        /// not drop a database that the current connection is using. Any exception, for example
        /// open connections elsewhere keeping the database in use, makes the method return false
        /// with the message discarded. ConnStr is left pointing at master afterwards.
        /// </summary>
        public bool DeleteBase()
        {
            bool bsuccess = true;
            try
            {
                ConnStr = "Integrated Security=true;Asynchronous Processing=true;Data Source="
                     + Serv_Name + ";Database = master";
                SqlConnection oConn = new SqlConnection(ConnStr);
                if (oConn == null) return false;
                oConn.Open();

                String sSQL = "DROP DATABASE " + QuoteIdentifier(Base_Name);

                SqlCommand oCmd = new SqlCommand(sSQL, oConn);
                IAsyncResult oResult=oCmd.BeginExecuteNonQuery();
                oResult.AsyncWaitHandle.WaitOne();
                oCmd.EndExecuteNonQuery(oResult);

                oCmd.Dispose();
                SqlConnection.ClearPool(oConn);
                oConn.Close();
            }
            catch (Exception exc)
            {
                string err = "Prilara::Base_Client::DeleteBase : " + exc.ToString();
                bsuccess = false;
            }
            return bsuccess;


        }

        /// <summary>
        /// Wraps a name in square brackets and doubles any ']' inside it, so a]b becomes [a]]b];
        /// null becomes the empty name [].
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Empties the three main caches so that the next calls reload them from the database;
        /// FileHeaderBytes, the line lists and Base_Headers_Names are kept.
        /// </summary>
        public void Free()
        {
            arrPos.Clear();
            arrXY.Clear();
            arrFileNames.Clear();
        }

        /// <summary>
        /// Creates the database and then its two tables in three separate commands: CREATE DATABASE
        /// over a master connection, then CREATE TABLE for Files and for Headers over a connection
        /// to the new database. Headers gets Index0, file_id (referencing Files) and trace_offset,
        /// then one column for each BaseFields entry of cgs whose flag is set, then Ready,
        /// TimeReady and Brak. Only SqlException is caught. A failure after CREATE DATABASE leaves
        /// the database in place with missing tables, and the method returns false.
        /// </summary>
        public bool NewBase(string name)
        {
            string Comm;
            MyConfidStruct MCS = new MyConfidStruct();
            if (Serv_Name == null) Serv_Name = "";
            if (Serv_Name.Length == 0)
            {
                string text = "Empty server string";
                string caption = "Not defined server";
                MessageBoxButtons btn = MessageBoxButtons.OK;
                DialogResult dlg = MessageBox.Show(text, caption, btn);
                return false;
            }
            
            Base_Name = name;
            ConnStr = "Integrated Security=true;Asynchronous Processing=true;Data Source="
                 + Serv_Name + ";Database = master";
            SqlConnection oConn = new SqlConnection(ConnStr);
            if (oConn == null) return false;
            try
            {
                oConn.Open();

                String sSQL = "CREATE DATABASE ";
                sSQL += QuoteIdentifier(name);

                SqlCommand oCmd = new SqlCommand(sSQL, oConn);
                IAsyncResult oResult = oCmd.BeginExecuteNonQuery();
                while (!oResult.IsCompleted)
                {
                    System.Threading.Thread.Sleep(100);
                }
                oCmd.EndExecuteNonQuery(oResult);

                oCmd.Dispose();
                oConn.Close();
                oConn.Dispose();

                // Reconnects to the new database so that the tables are created there and not in
                // master.
                ConnStr = "Integrated Security=true;Asynchronous Processing=true;Data Source="
                + Serv_Name + ";Database = " + name;

                oConn = new SqlConnection(ConnStr);
                if (oConn == null) return false;
                oConn.Open();

                // IDENTITY(1,1) numbers files from 1, which lets GetFileID use 0 to mean not
                // found.
                sSQL = "CREATE TABLE Files (file_id int IDENTITY(1,1) PRIMARY KEY,file_name nvarchar(256), file_format int)";
                oCmd = new SqlCommand(sSQL, oConn);

                oResult = oCmd.BeginExecuteNonQuery();
                while (!oResult.IsCompleted)
                {
                    System.Threading.Thread.Sleep(100);
                }
                oCmd.EndExecuteNonQuery(oResult);


                //
                // Create a table Headers
                //
                Base_Headers_Names.Clear();
                sSQL = "CREATE TABLE Headers(Index0 bigint IDENTITY(1,1) PRIMARY KEY, file_id int FOREIGN KEY REFERENCES Files(file_id),trace_offset bigint";
                IEnumerator myEnumerator = cgs.arrConfigValues.GetEnumerator();
                while (myEnumerator.MoveNext())
                {
                    MCS = (MyConfidStruct)myEnumerator.Current;
                    if (MCS.sect != "BaseFields")
                        continue;
                    // A BaseFields value is three space-separated words: a type word, a number
                    // that GetRowStruct reads, and a flag. For name Xbin and value int 4 True this
                    // appends ,Xbin Int; values with fewer than three words are skipped. The type
                    // words short, int and float map to SmallInt, Int and Real.
                    string[] parts = MCS.val.Split(' ');
                    if (parts.Length < 3)
                        continue;
                    // Only the exact spellings True and true include the column here, while
                    // GetRowStruct parses the same flag with Convert.ToBoolean.
                    if (parts[2] == "True" || parts[2] == "true")
                    {
                        Comm = ",";
                        Comm += MCS.name;

                        if (parts[0] == "short")
                            Comm += " SmallInt";

                        if (parts[0] == "int")
                            Comm += " Int";

                        if (parts[0] == "float")
                            Comm += " Real";

                        sSQL += Comm;
                        // The names are recorded in the order the columns were added, which is the
                        // order in which AddOneFile fills them.
                        Base_Headers_Names.Add(MCS.name);
                    }

                }
                // TimeStamp is SQL Server's rowversion type, which the server fills itself on
                // every insert and update, so the row builders below leave it alone.
                sSQL += ",Ready bit,TimeReady TimeStamp,Brak bit)";

                oCmd.Dispose();

                oCmd = new SqlCommand(sSQL, oConn);
                oResult = oCmd.BeginExecuteNonQuery();
                while (!oResult.IsCompleted)
                {
                    System.Threading.Thread.Sleep(100);
                }
                oCmd.EndExecuteNonQuery(oResult);
                oCmd.Dispose();
                oConn.Close();
                oConn.Dispose();
            }
            catch (SqlException exc)
            {
                string caption = "Error Detected in NewBase";
                MessageBoxButtons btn = MessageBoxButtons.OK;
                DialogResult dlg = MessageBox.Show(exc.ToString(), caption, btn);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Describes the current Headers columns using the BaseFields config. It opens SELECT *
        /// FROM Headers only to read the column names from the reader. For each column from index 2
        /// on, which skips Index0 and file_id, it records the name in CurrBaseFields and, if a
        /// matching BaseFields entry exists, adds a BaseFieldsStruct to the result. Columns without
        /// an entry, such as trace_offset or Ready, appear in CurrBaseFields only.
        /// </summary>
        public ArrayList GetRowStruct()
        {
            ArrayList arr = new ArrayList();
            ArrayList arr2 = new ArrayList();
            MyConfidStruct entry = new MyConfidStruct();
            try
            {
                string Comm = "SELECT * FROM Headers";
                ConnStr = "Integrated Security=true;Asynchronous Processing=true;Data Source="
                     + Serv_Name + ";Database = " + Base_Name +
                    ";Connection Timeout=1000";
                SqlConnection oConn = new SqlConnection(ConnStr);
                oConn.Open();
                SqlCommand oCmd = new SqlCommand(Comm, oConn);
                IAsyncResult oResult = oCmd.BeginExecuteReader();
                oResult.AsyncWaitHandle.WaitOne();

                SqlDataReader oReader = oCmd.EndExecuteReader(oResult);

                IEnumerator myEnumerator = cgs.arrConfigValues.GetEnumerator();
                if (CurrBaseFields.Count > 0)
                {
                    CurrBaseFields.Clear();
                }
                for (int n = 2; n < oReader.FieldCount; n++)
                {
                    string name = oReader.GetName(n);
                    // Reset rewinds the config enumerator so that each column searches the whole
                    // list from the start.
                    myEnumerator.Reset();
                    CurrBaseFields.Add(name);
                    while (myEnumerator.MoveNext())
                    {
                        entry = (MyConfidStruct)myEnumerator.Current;
                        if (entry.sect != "BaseFields")
                            continue;
                        if (entry.name == name)
                        {
                            // For the value short 9 True the entry gets wdTyp short, wd 9 and us
                            // true. Convert.ToBoolean accepts only true or false, in any letter
                            // case; any other word throws a FormatException, which the
                            // SqlException catch does not take.
                            string[] parts = entry.val.Split(' ');
                            if (parts.Length < 3)
                                continue;
                            bfs.name = entry.name;
                            bfs.wd = Convert.ToInt32(parts[1]);
                            bfs.wdTyp = parts[0];
                            bfs.us = Convert.ToBoolean(parts[2]);
                            arr.Add(bfs);
                            break;
                        }
                    }
                }
                oCmd.Cancel();
                oReader.Close();
                oReader.Dispose();
                oConn.Close();
                oConn.Dispose();
                oCmd.Dispose();
            }
            catch (SqlException sqlExc)
            {
                // On a SQL error the entries found so far are returned.
                DialogResult dres = MessageBox.Show(sqlExc.ToString());
                return arr;
            }
            return arr;
        }

        /// <summary>
        /// Registers one trace file and loads a Headers row for each of its traces. The steps run
        /// in order: skip if the name is already in Files, read the file's format with
        /// sy.GetFormat, insert the Files row, look up its new id, then read traces with
        /// sy.GetOneTrace and insert them in batches through a SqlDataAdapter. A true result also
        /// covers a name that was already present. Because CheckIsFileNameInBase answers true when
        /// Files cannot be read, that case also returns true without loading anything.
        /// </summary>
        public bool AddOneFile(string name)
        {
            if (CheckIsFileNameInBase(name) == true) return true;
            sy.arrSegyStruct = cgs.segystru;
            bool rr = sy.GetFormat(name);
            if (rr == false)
            {
                string caption = "Error GetFormat";
                MessageBoxButtons btn = MessageBoxButtons.OK;
                DialogResult dlg = MessageBox.Show("Error GetFormat", caption, btn);
                return false;
            }
            int format = sy.format;
            FORMAT = sy.format;
            ConnStr = "Integrated Security=true;Asynchronous Processing=true;Data Source="
                 + Serv_Name + ";Database = " + Base_Name;
            SqlConnection oConn = new SqlConnection(ConnStr);
            if (oConn == null) return false;
            try
            {
                oConn.Open();

                StringBuilder str = new StringBuilder();
                str.Append("VALUES (@file_name,");
                str.Append(format.ToString());
                str.Append(")");

                // The name goes in as a parameter, while the format integer is placed straight in
                // the text, giving VALUES (@file_name,2) for format 2.
                SqlCommand oCmdFileInsert = new SqlCommand(@"INSERT INTO Files (file_name, file_format) " + str.ToString(), oConn);
                oCmdFileInsert.Parameters.AddWithValue("@file_name", name);
                IAsyncResult oResult = oCmdFileInsert.BeginExecuteNonQuery();
                while (!oResult.IsCompleted)
                {
                    System.Threading.Thread.Sleep(100);
                }
                oCmdFileInsert.EndExecuteNonQuery(oResult);
                oCmdFileInsert.Dispose();

                // GetRowStruct is called once per instance, and its result is kept in arrRowStru.
                if (arrRowStru == null)
                {
                    arrRowStru = GetRowStruct();
                }
                // The id is read back by name through a separate connection; with duplicate names
                // the first row returned wins, and 0 abandons the load.
                int id = GetFileID(name);
                if (id == 0) return false;

                string sSQL = "SELECT * FROM dbo.Headers";
                SqlDataAdapter admin = new SqlDataAdapter(sSQL, oConn);
                // SqlCommandBuilder derives the INSERT for the writable columns from the SELECT *
                // schema, with column names quoted in square brackets.
                SqlCommandBuilder build = new SqlCommandBuilder(admin);
                build.QuotePrefix = "[";
                build.QuoteSuffix = "]";
                SqlCommand prj_ins = build.GetInsertCommand();

                DataSet myds = new DataSet();
                // Fill loads every existing Headers row into myds to get the schema. Those rows
                // stay Unchanged, so Update sends only the new rows added below.
                admin.Fill(myds, "Headers");
                admin.InsertCommand = prj_ins;

                DataColumn myCol = new DataColumn();
                IEnumerator rowEnum = arrRowStru.GetEnumerator();
                sy.TrasPos = 0;
                long CountTras = 0;
                int nold = 0;
                int count = 0, numCounts = 10000;
                // The loop ends when sy.GetOneTrace returns false. Each pass uses sy.TrasPosBegin
                // as the trace's offset and sy.traceOne.Header for the values of the configured
                // columns.
                while (sy.GetOneTrace(name))
                {
                    DataRow myRow = myds.Tables["Headers"].NewRow();
                    myCol = myds.Tables[0].Columns["file_id"];
                    myRow[myCol] = id;
                    myCol = myds.Tables[0].Columns["trace_offset"];
                    myRow[myCol] = sy.TrasPosBegin;


                    for (int n = 0; n < Base_Headers_Names.Count; n++)
                    {
                        string name2 = (string)(Base_Headers_Names[n]);
                        myCol = myds.Tables[0].Columns[name2];
                        // Values are looked up in the trace header by the column's own name, so
                        // header keys and configured column names have to match.
                        myRow[myCol] = sy.traceOne.Header[name2];
                    }
                    myds.Tables[0].Rows.Add(myRow);
                    count++;
                    // Rows are flushed once more than numCounts are waiting: the 10001st added row
                    // triggers Update. Clear then also drops the rows that Fill preloaded, which
                    // keeps the DataSet from growing.
                    if (count > numCounts)
                    {
                        admin.Update(myds, "Headers");
                        myds.Tables[0].Clear();
                        count = 0;
                    }
                    rowEnum.Reset();
                    CountTras++;
                    // Progress is in whole percent. With NtrasInFile 2000, k rises by one every 20
                    // traces, and a message is sent only when k changes, so about 100 messages go
                    // out per file.
                    int k = (int)((100 * CountTras) / sy.NtrasInFile);
                    if (nold != k)
                    {
                        nold = k;
                        System.Windows.Forms.Message msg = new System.Windows.Forms.Message();
                        msg.LParam = (IntPtr)k;
                        msg.WParam = (IntPtr)0;
                        msg.Msg = 1001;
                        msg.HWnd = Process.GetCurrentProcess().MainWindowHandle;
                        this.DefWndProc(ref msg);
                    }
                }

                // Rows left after the last full batch are written here.
                if (myds.Tables[0].Rows.Count > 0)
                {
                    admin.Update(myds, "Headers");
                    myds.Tables[0].Clear();
                }
                myCol.Dispose();
                prj_ins.Dispose();

                oConn.Close();
                oConn.Dispose();
                myds.Dispose();
                admin.Dispose();
                build.Dispose();
                sy.Dispose();
            }
            catch (SqlException sqlExc)
            {
                string caption = "Error Detected in NewBase";
                MessageBoxButtons btn = MessageBoxButtons.OK;
                DialogResult dlg = MessageBox.Show(sqlExc.ToString(), caption, btn);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the file_id of the first Files row whose name equals name, or 0 when none
        /// matches or a SQL error occurs, in which case a message box is shown.
        /// </summary>
        public int GetFileID(string name)
        {
            int id = 0;
            ConnStr = "Integrated Security=true;Asynchronous Processing=true;Data Source="
                  + Serv_Name + ";Database = " + Base_Name;
            SqlConnection oConn = new SqlConnection(ConnStr);
            if (oConn == null) return 0;
            try
            {
                oConn.Open();
                
                StringBuilder str = new StringBuilder();
                str.Append("SELECT file_id from Files WHERE file_name=");
                str.Append("@file_name");
                SqlCommand oCmd = new SqlCommand(str.ToString(), oConn);
                oCmd.Parameters.AddWithValue("@file_name", name);
                IAsyncResult oResult = oCmd.BeginExecuteReader();
                oResult.AsyncWaitHandle.WaitOne();
                SqlDataReader oReader = oCmd.EndExecuteReader(oResult);
                if (oReader.Read())
                {
                    int val = oReader.GetInt32(0);
                    id = val;
                }
                oReader.Dispose();
                oCmd.Dispose();
                oConn.Close();
                oConn.Dispose();
            }
            catch (SqlException sqlExc)
            {
                string caption = "Error Detected in GetFileID";
                MessageBoxButtons btn = MessageBoxButtons.OK;
                DialogResult dlg = MessageBox.Show(sqlExc.ToString(), caption, btn);
                return 0;
            }
            return id;
        }


        /// <summary>
        /// Returns all names in Files, in whatever order the server returns them because the query
        /// has no ORDER BY. Returns null when Serv_Name is empty or on any error. FORMAT is left at
        /// the format of the last row read.
        /// </summary>
        public ArrayList GetFileNamesFromBase()
        {
            ArrayList al = new ArrayList();
            string sSQL = "";
            FileBase_Stru fbs = new FileBase_Stru();
            if (Serv_Name == null) Serv_Name = "";

            if (Serv_Name.Length == 0)
            {
                string text = "Empty server string";
                string caption = "Not defined server";
                MessageBoxButtons btn = MessageBoxButtons.OK;
                DialogResult dlg = MessageBox.Show(text, caption, btn);
                return null;
            }

            ConnStr = "Integrated Security=true;Asynchronous Processing=true;Data Source="
                     + Serv_Name + ";Database = " + Base_Name;
            SqlConnection oConn = new SqlConnection(ConnStr);
            if (oConn == null) return null;
            try
            {
                oConn.Open();
                
                SqlCommand oCmd;
                sSQL = "SELECT * FROM Files";
                oCmd = new SqlCommand(sSQL, oConn);
                IAsyncResult oResult = oCmd.BeginExecuteReader();
                oResult.AsyncWaitHandle.WaitOne();
                SqlDataReader oReader = oCmd.EndExecuteReader(oResult);
                while (oReader.Read())
                {
                    fbs.id = oReader.GetInt32(0);
                    fbs.name = oReader.GetString(1);
                    fbs.format = oReader.GetInt32(2);
                    FORMAT = fbs.format;
                    al.Add(fbs.name);

                }
                oCmd.Cancel();
                oReader.Close();
                oReader.Dispose();
                oCmd.Dispose();
                oConn.Close();
                oConn.Dispose();
            }
            catch (Exception Exc)
            {
                string caption = "Error Detected in GetFileList";
                MessageBoxButtons btn = MessageBoxButtons.OK;
                DialogResult dlg = MessageBox.Show(Exc.ToString(), caption, btn);
                return null;
            }
            return al;
        }

        /// <summary>
        /// Tests whether name is already registered by an exact, case-sensitive string comparison
        /// against every Files name. A null list, from a missing server or a query error, counts as
        /// present, so AddOneFile and AddOneTrace then skip the insert.
        /// </summary>
        public bool CheckIsFileNameInBase(string name)
        {
            bool ret = false;
            ArrayList al = GetFileNamesFromBase();
            if (al == null) return true;
            foreach (string sr in al)
            {
                if (sr == name)
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Removes a file and its traces. The Headers rows go first because their file_id
        /// references Files, and both deletes share one transaction so that they are committed
        /// together. Nothing here catches exceptions: a failure propagates to the caller with the
        /// transaction uncommitted. An unknown name gives id 0, which matches no rows.
        /// </summary>
        public void DeleteFile(string name)
        {
            string Comm;
            int id = GetFileID(name);
            ConnStr = "Integrated Security=true;Asynchronous Processing=true;Data Source="
                + Serv_Name + ";Database = " + Base_Name;
            SqlConnection oConn = new SqlConnection(ConnStr);
            if (oConn == null) return;
            oConn.Open();
            SqlTransaction myTransaction = oConn.BeginTransaction();

            Comm = String.Format("DELETE FROM Headers WHERE file_id={0}", id);
            SqlCommand oCmd = new SqlCommand(Comm, oConn);
            oCmd.Transaction = myTransaction;
            IAsyncResult oResult = oCmd.BeginExecuteNonQuery();
            while (!oResult.IsCompleted)
            {
                System.Threading.Thread.Sleep(10);
            }
            oCmd.EndExecuteNonQuery(oResult);
            oCmd.CommandText = String.Format("DELETE FROM Files WHERE file_id={0}", id);
            oResult = oCmd.BeginExecuteNonQuery();
            while (!oResult.IsCompleted)
            {
                System.Threading.Thread.Sleep(10);
            }
            oCmd.EndExecuteNonQuery(oResult);
            myTransaction.Commit();
            oCmd.Dispose();
            oConn.Close();
            oConn.Dispose();
        }

        /// <summary>
        /// Runs any statement text as a non-query against the current database and shows Ready when
        /// it completes. Errors in the command are shown in a message box instead of being thrown,
        /// and the finally block closes the connection on both paths; a failed open happens before
        /// the try and propagates.
        /// </summary>
        public void freeSqlCommand(string com)
        {
            ConnStr = "Integrated Security=true;Asynchronous Processing=true;Data Source="
                    + Serv_Name + ";Database = " + Base_Name +
                    ";Connection Timeout=1000";
            SqlConnection oConn = new SqlConnection(ConnStr);
            if (oConn == null) return;
            oConn.Open();
            try
            {
                SqlCommand oCmd = new SqlCommand(com, oConn);
                IAsyncResult oResult = oCmd.BeginExecuteNonQuery();
                while (!oResult.IsCompleted)
                {
                    System.Threading.Thread.Sleep(100);
                }
                oCmd.EndExecuteNonQuery(oResult);

                string caption = "Sql Command";
                MessageBoxButtons btn = MessageBoxButtons.OK;
                DialogResult dlg = MessageBox.Show("Ready", caption, btn);


            }
            catch (Exception Exc)
            {
                string caption = "Error Detected in freeSqlCommand";
                MessageBoxButtons btn = MessageBoxButtons.OK;
                DialogResult dlg = MessageBox.Show(Exc.ToString(), caption, btn);

            }
            finally
            {
                oConn.Close();
            }
        }

        /// <summary>
        /// Returns the sorted distinct values of one grid-number column, filtered by param2.m_Limit
        /// through GetXYBins: m_Base_wd1 when cross is true, m_Base_wd2 when it is false.
        /// </summary>
        public ArrayList GetLinesNum(bool cross)
        {
            ArrayList arr = new ArrayList();
            string fname;
            if (cross)
            {
                fname = param2.m_Base_wd1;
            }
            else
            {
                fname = param2.m_Base_wd2;
            }
            arr = GetXYBins(fname);
            return arr;
        }

        /// <summary>
        /// Finds the two end traces of one line. fname2 is the column held at num and fname is the
        /// column that varies along the line. MIN and MAX of fname over the line give Num1 and
        /// Num2, and the first row at each extreme supplies poi1 and poi2 from the m_WdX and m_WdY
        /// columns. For num 120 with fname running from 5 to 200, Num1 is 5 and Num2 is 200. A line
        /// with a single fname value returns with both numbers equal, and GetLines uses that to
        /// skip it.
        /// </summary>
        private LineStru GetOneLine(int num, bool cross)
        {
            LineStru Line = new LineStru();
   
            string fname, fname2; int min=0, max = 0;
            // Uses ConnStr as it was built by the caller's earlier calls.
            if (ConnStr.Length == 0) return Line;
            SqlConnection oConn = new SqlConnection(ConnStr);
            if (oConn == null) return Line;
            oConn.Open();
            if (cross)
            {
                fname = param2.m_Base_wd2;
                fname2 = param2.m_Base_wd1;
            }
            else
            {
                fname = param2.m_Base_wd1;
                fname2 = param2.m_Base_wd2;
            }
            try
            {
                string sSQL = String.Format("SELECT MIN({0}),MAX({0}) FROM Headers WHERE {1}={2}", fname, fname2, num);
    
                SqlCommand oCmd = new SqlCommand(sSQL, oConn);
                IAsyncResult oResult = oCmd.BeginExecuteReader();
                oResult.AsyncWaitHandle.WaitOne();
                SqlDataReader oReader = oCmd.EndExecuteReader(oResult);

                if (oReader.Read())
                {
                    // A num with no rows gives NULL here; its empty string fails Convert.ToInt32,
                    // and the catch shows a message and returns the default Line.
                    min = Convert.ToInt32((oReader.GetValue(0)).ToString());
                    max = Convert.ToInt32((oReader.GetValue(1)).ToString());
                }
                oCmd.Cancel();
                oReader.Close();
                oReader.Dispose();
                oCmd.Dispose();
             

                if (max == min)
                {
                    oConn.Close();
                    oConn.Dispose();
                    return Line;
                }

                // {3} is min and {2} is num, so the condition reads fname=min AND fname2=num.
                string sSQL2 = String.Format("SELECT * FROM Headers WHERE {0}={3} AND {1}={2}", fname, fname2, num,min);

                oCmd = new SqlCommand(sSQL2, oConn);
                IAsyncResult oResult2 = oCmd.BeginExecuteReader();
                oResult2.AsyncWaitHandle.WaitOne();
                oReader = oCmd.EndExecuteReader(oResult2);

                if (oReader.Read())
                {
                    Line.poi1.X = Convert.ToInt32((oReader.GetValue(oReader.GetOrdinal(param2.m_WdX))).ToString());
                    Line.poi1.Y = Convert.ToInt32((oReader.GetValue(oReader.GetOrdinal(param2.m_WdY))).ToString());
                    Line.Num1 = Convert.ToInt32((oReader.GetValue(oReader.GetOrdinal(fname))).ToString());
                }
                oCmd.Cancel();
                oReader.Close();
                oReader.Dispose();
                oCmd.Dispose();
                    sSQL = String.Format("SELECT * FROM Headers WHERE {0}={3} AND {1}={2}", fname, fname2, num,max);

                oCmd = new SqlCommand(sSQL, oConn);
                IAsyncResult oResult3 = oCmd.BeginExecuteReader();
                oResult3.AsyncWaitHandle.WaitOne();
                oReader = oCmd.EndExecuteReader(oResult3);

                if (oReader.Read())
                {
                    Line.poi2.X = Convert.ToInt32((oReader.GetValue(oReader.GetOrdinal(param2.m_WdX))).ToString());
                    Line.poi2.Y = Convert.ToInt32((oReader.GetValue(oReader.GetOrdinal(param2.m_WdY))).ToString());
                    Line.Num2 = Convert.ToInt32((oReader.GetValue(oReader.GetOrdinal(fname))).ToString());
                }
                oCmd.Cancel();
                oReader.Close();
                oReader.Dispose();
                oCmd.Dispose();

                oConn.Close();
                oConn.Dispose();
            }
            catch (Exception Exc)
            {
                string caption = "Error Detected in GetOneLine";
                MessageBoxButtons btn = MessageBoxButtons.OK;
                DialogResult dlg = MessageBox.Show(Exc.ToString(), caption, btn);
                return Line;
            }
            return Line;
        }

        /// <summary>
        /// Builds lists of line end points: with InlineCrossLine 0 both lists, with 1 only
        /// arrLinesCross, with 2 only arrLinesIn. arrLinesCross gets one LineStru per distinct
        /// m_Base_wd2 value, spanning m_Base_wd1, and arrLinesIn gets one per distinct m_Base_wd1
        /// value, spanning m_Base_wd2. Lines whose two ends share a number are skipped. Results are
        /// appended, so the lists grow on repeated calls.
        /// </summary>
        public void GetLines(int InlineCrossLine)
        {
            LineStru line;
            ArrayList oldNums = new ArrayList();
            ConnStr = "Integrated Security=true;Asynchronous Processing=true;Data Source="
                    + Serv_Name + ";Database = " + Base_Name +
                    ";Connection Timeout=1000";
            SqlConnection oConn = new SqlConnection(ConnStr);
            if (oConn == null) return;

            // This connection serves only the two index attempts; GetOneLine opens its own
            // connection for each line from the current ConnStr.
            try
            {
                oConn.Open();
                try
                {
                    String sSQL = String.Format("CREATE INDEX IX_wd{0} ON Headers ({0})", param2.m_Base_wd1);
                    SqlCommand command = new SqlCommand(sSQL, oConn);
                    IAsyncResult result = command.BeginExecuteNonQuery();
                    while (!result.IsCompleted)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    command.EndExecuteNonQuery(result);
                }
                catch (SqlException SQLexc)
                {
                    string err = "Error Index" + SQLexc.ToString();
                }
                try
                {
                    String sSQL = String.Format("CREATE INDEX IX_wd{0} ON Headers ({0})", param2.m_Base_wd2);
                    SqlCommand command = new SqlCommand(sSQL, oConn);
                    IAsyncResult result = command.BeginExecuteNonQuery();
                    while (!result.IsCompleted)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    command.EndExecuteNonQuery(result);
                }
                catch (SqlException SQLexc)
                {
                    string err = "Error Index" + SQLexc.ToString();
                }

                if (InlineCrossLine == 0 || InlineCrossLine == 1)
                {
                    oldNums = GetLinesNum(false);
                    for (int i = 0; i < oldNums.Count; i++)
                    {
                        // GetOneLine makes one call per line number, each running up to three
                        // queries, so the cost grows with the number of distinct values.
                        line = GetOneLine((int)oldNums[i], false);
                        if (line.Num1 == line.Num2)
                        {
                            continue;
                        }
                        // line.line records the fixed number of the line, while Num1 and Num2 hold
                        // its range along the line.
                        line.line = (int)oldNums[i];
                        arrLinesCross.Add(line);
                    }
                    oldNums.Clear();
                }
                if (InlineCrossLine == 0 || InlineCrossLine == 2)
                {
                    oldNums = GetLinesNum(true);
                    for (int i = 0; i < oldNums.Count; i++)
                    {
                        line = GetOneLine((int)oldNums[i], true);
                        if (line.Num1 == line.Num2)
                        {
                            continue;
                        }
                        line.line = (int)oldNums[i];
                        arrLinesIn.Add(line);
                    }
                    oldNums.Clear();
                }
                oConn.Close();
                oConn.Dispose();
            }
            catch (Exception Exc)
            {
                string caption = "Error Detected in GetLines";
                MessageBoxButtons btn = MessageBoxButtons.OK;
                DialogResult dlg = MessageBox.Show(Exc.ToString(), caption, btn);
            }
        }
    
        /// <summary>
        /// Reads every trace of one line, ordered along it. cross true selects rows with m_Base_wd1
        /// equal to num, ordered by m_Base_wd2; cross false does the reverse. Whichever branch ran,
        /// each position gets wd1 = num and wd2 = the value of the ordering column, and these go
        /// into the Trass header as short. FileHeaderBytes is filled from the first Files entry if
        /// it is still null. Errors return the list built so far.
        /// </summary>
        public ArrayList GetOneLineTrass(int num, bool cross)
        {
            ArrayList arr = new ArrayList();
            string wher = "";
            string f2 = "";
            FilePos_Stru pos = new FilePos_Stru();
            arr.Clear();
            if (cross)
            {
                wher = "WHERE " + param2.m_Base_wd1 + "=" + num.ToString() +
                                       " ORDER BY " + param2.m_Base_wd2;
                f2 = param2.m_Base_wd2;
            }
            else
            {
                wher = "WHERE " + param2.m_Base_wd2 + "=" + num.ToString() +
                                       " ORDER BY " + param2.m_Base_wd1;
                f2 = param2.m_Base_wd1;
            }


            // Needs ConnStr from an earlier call; when it is empty an empty list is returned.
            if (ConnStr.Length == 0) return arr;
            
            if (arrFileNames.Count == 0)
            {
                GetFileList();
            }
            if (FileHeaderBytes ==null)
            {
                FileHeaderBytes = new byte [3600];
                // Takes the header from the first file in the cache, so the cache must be
                // non-empty at this point.
                FileBase_Stru fb = (FileBase_Stru)arrFileNames[0];
                sy.arrSegyStruct = cgs.segystru;
                sy.GetFormat(fb.name);
                FORMAT = sy.format;
                sy.FileHeaderBytes.CopyTo(FileHeaderBytes, 0);
            }
            SqlConnection oConn = new SqlConnection(ConnStr);
            if (oConn == null) return arr;

            oConn.Open();

            try
            {
                String sSQL = "SELECT file_id, trace_offset, " + f2 + " FROM Headers "
                             + wher;
                SqlCommand oCmd = new SqlCommand(sSQL, oConn);
                IAsyncResult oResult = oCmd.BeginExecuteReader();
              
                oResult.AsyncWaitHandle.WaitOne();
                SqlDataReader oReader = oCmd.EndExecuteReader(oResult);
              
                int id = -1;
                while (oReader.Read())
                {
                    pos.id = oReader.GetInt32(0);
                    pos.pos = oReader.GetInt64(1);
                    pos.wd2 = Convert.ToInt32((oReader.GetValue(2)).ToString());
                    pos.wd1 = num;
                    if (pos.id != id)
                    {
                        id = pos.id;
                        pos.name = GetIdName(pos.id);
                    }
                    arrPos.Add(pos);
                }
                oCmd.Cancel();
                oReader.Close();
                oReader.Dispose();
                oCmd.Dispose();
                oConn.Close();
                oConn.Dispose();
            }
            catch (Exception Exc)
            {
                string caption = "Error Detected in BaseToFile";
                MessageBoxButtons btn = MessageBoxButtons.OK;
                DialogResult dlg = MessageBox.Show(Exc.ToString(), caption, btn);
                return arr;
            }
            if (arrPos.Count == 0)
            {
                string caption = "Error Detected in BaseToFile";
                string text = "No Traces, arrPos empty";
                MessageBoxButtons btn = MessageBoxButtons.OK;
                DialogResult dlg = MessageBox.Show(text, caption, btn);
                return arr;
            }
            IEnumerator myEnumerator = arrPos.GetEnumerator();
            int id1 = -1;
            myEnumerator.MoveNext();
            pos = (FilePos_Stru)myEnumerator.Current;
            StreamReader strm = new StreamReader(pos.name);

            IEnumerator formatEnum = arrPos.GetEnumerator();
            id1 = -1;
            sy.BinHeader = null;
            sy.BinHeaderLen = 0;
            while (formatEnum.MoveNext())
            {
                pos = (FilePos_Stru)formatEnum.Current;
                if (id1 != pos.id)
                {
                    sy.BinHeader = null;
                    sy.BinHeaderLen = 0;
                    id1 = pos.id;
                }
                if (sy.BinHeaderLen == 0)
                {
                    FileNameForAnomal = pos.name;
                    bool rr = sy.GetFormat(pos.name);
                    if (rr == false)
                    {
                        string caption = "Error Detected in BaseToFile";
                        string text = "Can't GetFormat for file " + pos.name;
                        MessageBoxButtons btn = MessageBoxButtons.OK;
                        DialogResult dlg = MessageBox.Show(text, caption, btn);
                        strm.Close();
                        return arr;
                    }
          
                }
                Trass t = sy.GetOneTracePos(pos.name, pos.pos);
                // The (short) cast keeps only the low 16 bits, so numbers above 32767 wrap; 40000,
                // for example, becomes -25536.
                t.Header["wd1"] = (short)pos.wd1;
                t.Header["wd2"] = (short)pos.wd2;
                arr.Add(t);
            }
            strm.Close();
            arrPos.Clear();
            return arr;
        }

        /// <summary>
        /// Fills arrPos with the position and both grid numbers of every Headers row, or only of
        /// rows matching param2.m_Limit, and returns the count, or 0 on an error or when no rows
        /// match. param2 is taken from cgs.param here, and this is what sets it for the other
        /// methods. m_where only switches the filter on when it is non-empty; the filter text
        /// itself is m_Limit. The list is kept for GetNextTtrace and GetNextTrasBuf and is appended
        /// to, so Free should run before a fresh query.
        /// </summary>
        public int GetArrFilePos(string m_where)
        {
            FilePos_Stru pos = new FilePos_Stru();
            param2 = cgs.param;

            ConnStr = "Integrated Security=true;Asynchronous Processing=true;Data Source="
                    + Serv_Name + ";Database = " + Base_Name;
            if (arrFileNames.Count == 0)
            {
                GetFileList();
            }
            SqlConnection oConn = new SqlConnection(ConnStr);
            if (oConn == null) return 0;
            oConn.Open();
            try
            {
                String sSQL = "SELECT file_id, trace_offset, " + param2.m_Base_wd1 + ", "
                      + param2.m_Base_wd2 + " FROM Headers";
                if (m_where.Length > 0)
                {
                    sSQL += " WHERE ";
                    sSQL += param2.m_Limit;
                }
                SqlCommand oCmd = new SqlCommand(sSQL, oConn);

                IAsyncResult oResult = oCmd.BeginExecuteReader();
                oResult.AsyncWaitHandle.WaitOne();
                SqlDataReader oReader = oCmd.EndExecuteReader(oResult);
                int id = -1;
                while (oReader.Read())
                {
                    pos.id = oReader.GetInt32(0);
                    pos.pos = oReader.GetInt64(1);
                    pos.wd1 = Convert.ToInt32((oReader.GetValue(2)).ToString());
                    pos.wd2 = Convert.ToInt32((oReader.GetValue(3)).ToString());
                    // Name and format are looked up only when file_id changes from the previous
                    // row; GetFormatById also sets FORMAT.
                    if (pos.id != id)
                    {
                        id = pos.id;
                        pos.name = GetIdName(pos.id);
                        pos.format = GetFormatById(pos.id);
                    }
                    arrPos.Add(pos);
                    FORMAT = pos.format;
                }
                oCmd.Cancel();
                oReader.Close();
                oReader.Dispose();
                oCmd.Dispose();
                oConn.Close();
                oConn.Dispose();
            }
            catch (Exception Exc)
            {
                string caption = "Error Detected in GetArrFilePos";
                MessageBoxButtons btn = MessageBoxButtons.OK;
                DialogResult dlg = MessageBox.Show(Exc.ToString(), caption, btn);
                return 0;
            }
            if (arrPos.Count == 0)
            {
                string caption = "Error Detected in GetArrFilePos";
                string text = "No Traces, arr empty";
                MessageBoxButtons btn = MessageBoxButtons.OK;
                DialogResult dlg = MessageBox.Show(text, caption, btn);
                return 0;
            }
            return arrPos.Count;
        }

        /// <summary>
        /// Returns the trace at index Num of arrPos as filled by GetArrFilePos, or null when the
        /// list is empty or Num is past its end. Both grid numbers are stored in the header as
        /// short under wd1 and wd2 and copied to Xbin and Ybin. The first call that finds
        /// FileHeaderBytes null copies the header of this trace's file.
        /// </summary>
        public Trass GetNextTtrace(int Num)
        {
            if (arrPos.Count == 0) return null;
            if (Num >= arrPos.Count) return null;
            FilePos_Stru pos = (FilePos_Stru)arrPos[Num];
            Trass tra = sy.GetOneTracePos(pos.name, pos.pos);
            tra.Header["wd1"] = (short)pos.wd1;
            tra.Header["wd2"] = (short)pos.wd2;
            // The (short) unbox works because the value was just stored as a short.
            tra.Header["Xbin"] = (short)tra.Header["wd1"];
            tra.Header["Ybin"] = (short)tra.Header["wd2"];
            if (FileHeaderBytes == null)
            {
                sy.GetHeaderBytes(pos.name);
                FileHeaderBytes = new byte[3600];
                sy.FileHeaderBytes.CopyTo(FileHeaderBytes, 0);
            }
            return tra;
        }

        /// <summary>
        /// This is the main reader behind GetOneBin and GetNextTrasBuf. comm is a SQL tail appended
        /// after FROM Headers, and each matching row becomes a Trass whose ID comes from Index0,
        /// with Xbin, Ybin, wd1, wd2 and Distance set in its header. Headers must therefore have
        /// Xbin, Ybin and Distance columns. Any error in the query returns null without a message,
        /// and so does an empty result, so callers test for null rather than for an empty list.
        /// </summary>
        public ArrayList GetOneTrace(string comm)
        {
            ArrayList arr = new ArrayList();
            ArrayList trArr = new ArrayList();
            FilePos_Stru pos = new FilePos_Stru();
            ConnStr = "Integrated Security=true;Asynchronous Processing=true;Data Source="
                   + Serv_Name + ";Database = " + Base_Name +
                   ";Connection Timeout=1000";
            if (arrFileNames.Count == 0)
            {
                GetFileList();
            }
            SqlConnection oConn = new SqlConnection(ConnStr);
            if (oConn == null) return null;
  
            oConn.Open();
            try
            {
                String sSQL = "SELECT Index0, file_id, trace_offset, Xbin, Ybin, Distance FROM Headers "
                              + comm;
                SqlCommand oCmd = new SqlCommand(sSQL, oConn);

                IAsyncResult oResult = oCmd.BeginExecuteReader();
                oResult.AsyncWaitHandle.WaitOne();
                SqlDataReader oReader = oCmd.EndExecuteReader(oResult);
                int id = -1;
                while (oReader.Read())
                {
                    pos.Tras_ID = Convert.ToInt64(oReader.GetValue(0));
                    pos.id = Convert.ToInt32(oReader.GetValue(1));
                    pos.pos = Convert.ToInt64(oReader.GetValue(2));
                    pos.wd1 = Convert.ToInt32(oReader.GetValue(3));
                    pos.wd2 = Convert.ToInt32(oReader.GetValue(4));
                    // A NULL Distance comes back as DBNull and is stored as 0.
                    Type val = oReader.GetValue(5).GetType();
                    pos.Distance = 0;
                    if (val.Name != "DBNull")
                    {
                        pos.Distance = Convert.ToInt32(oReader.GetValue(5));
                    }
                    if (pos.id != id)
                    {
                        id = pos.id;
                        pos.name = GetIdName(pos.id);
                    }
                    trArr.Add(pos);
                }
                oCmd.Cancel();
                oReader.Close();
                oReader.Dispose();
                oCmd.Dispose();
                oConn.Close();
                oConn.Dispose();
            }
            catch (Exception Exc)
            {
                string err = Exc.ToString();
                return null;
            }
            if (trArr.Count == 0)
            {
                return null;
            }
            IEnumerator myEnumerator = trArr.GetEnumerator();
            int idd = -1;
            myEnumerator.MoveNext();
            pos = (FilePos_Stru)myEnumerator.Current;
            StreamReader strm = new StreamReader(pos.name);

            IEnumerator formatEnum = trArr.GetEnumerator();
            idd = -1;
            // sy receives the configuration and segystru before the first GetFormat call of this
            // read.
            sy.cgs = cgs;
            sy.arrSegyStruct = cgs.segystru;
            sy.BinHeader = null;
            sy.BinHeaderLen = 0;
            while (formatEnum.MoveNext())
            {
                pos = (FilePos_Stru)formatEnum.Current;
                if (idd != pos.id)
                {
                    idd = pos.id;
                    sy.BinHeader = null;
                    sy.BinHeaderLen = 0;
                }
                if (sy.BinHeaderLen == 0)
                {
                    bool rr = sy.GetFormat(pos.name);
                    if (rr == false)
                    {
                        string caption = "Error Detected in BaseToFile";
                        string text = "Can't GetFormat for file " + pos.name;
                        MessageBoxButtons btn = MessageBoxButtons.OK;
                        DialogResult dlg = MessageBox.Show(text, caption, btn);
                        strm.Close();
                        return null;
                    }
                    if (FileHeaderBytes == null)
                    {
                        FileHeaderBytes = new byte[3600];
                    }
                    // The file header is copied again every time GetFormat runs, so
                    // FileHeaderBytes ends up holding the header of the last file read.
                    sy.FileHeaderBytes.CopyTo(FileHeaderBytes, 0);
                }
                if (idd != pos.id)
                {
                    idd = pos.id;
                    sy.BinHeader = null;
                    sy.BinHeaderLen = 0;
                }
                Trass t = sy.GetOneTracePos(pos.name, pos.pos);
                t.Header["wd1"] = (short)pos.wd1;
                t.Header["wd2"] = (short)pos.wd2;
                t.ID = pos.Tras_ID;
                // Xbin and Ybin go in as short, but Distance stays a boxed int; GetOneOffset
                // unboxes it with (int), which would throw on a short.
                t.Header["Xbin"] = (short)pos.wd1;
                t.Header["Ybin"] = (short)pos.wd2;
                t.Header["Distance"] = pos.Distance;
                arr.Add(t);
            }
            strm.Close();
            trArr.Clear();
            return arr;
        }

        /// <summary>
        /// Returns the traces in a block of lines around arrPos[Num]. It finds that trace's two
        /// grid numbers in the sorted lists arrLinesIn (m_Base_wd1 values) and arrLinesCross
        /// (m_Base_wd2 values), widens an index window around each, and reads every trace inside
        /// both value ranges through GetOneTrace. GetArrFilePos must have filled arrPos first. With
        /// a size above 1 and a list longer than that size, the window spans size+1 lines; a list
        /// no longer than the size is taken whole.
        /// </summary>
        public ArrayList GetNextTrasBuf(int Num, int Xsize, int Ysize)
        {
            ArrayList arr = new ArrayList();
            FilePos_Stru pos = new FilePos_Stru();
            string where = "";
            int a, b, c, d, X1, Y1, X2, Y2;
            int MMAX = Xsize * Ysize;
            if (arrXY.Count == 0)
            {
                getXYArr();
            }
            // The lists are fetched only when empty and are then kept, so later calls reuse them;
            // here they must hold numbers, not LineStru entries from GetLines.
            if (arrLinesIn.Count == 0) arrLinesIn = GetLinesNum(true);
            if (arrLinesCross.Count == 0) arrLinesCross = GetLinesNum(false);
            pos = (FilePos_Stru)arrPos[Num];
            int notFound = -1;
            X2 = notFound; X1 = notFound; Y2 = notFound; Y1 = notFound;
            // Y2 becomes the index of pos.wd1 in the sorted list, and X2 the index of pos.wd2.
            for (int i = 0; i < arrLinesIn.Count; i++)
            {
                if (pos.wd1 == (int)arrLinesIn[i])
                {
                    Y2 = i;
                    break;
                }
            }
            for (int i = 0; i < arrLinesCross.Count; i++)
            {
                if (pos.wd2 == (int)arrLinesCross[i])
                {
                    X2 = i;
                    break;
                }
            }
            
            Y1 = Y2;
            X1 = X2;
            b = a = Y2;
            // A list no longer than Xsize is taken whole, from index 0 to the last entry.
            if (arrLinesIn.Count <= Xsize)
            {
                b = 0;
                a = arrLinesIn.Count - 1;
            }
            else if (Xsize > 1)
            {
                // Widening alternates: the lower index moves down if it can, then the upper index
                // moves up if it can, until they are Xsize apart. For ten lines, Y2 5 and Xsize 3
                // this gives b 4, a 6, then b 3, so indices 3 to 6; at Y2 0 only a grows, giving 0
                // to 3.
                while ((a - b) < Xsize)
                {
                    if (b > 0) b--;
                    if ((a - b) >= Xsize) break;
                    if ((a + 1) < arrLinesIn.Count) a++;
                }
            }

            d = c = X2;
            if (arrLinesCross.Count <= Ysize)
            {
                d = 0;
                c = arrLinesCross.Count - 1;
            }
            else
            {
                if (Ysize > 1)
                {
                    while ((c - d) < Ysize)
                    {
                        if (d > 0) d--;
                        if ((c - d) >= Ysize) break;
                        if ((c + 1) < arrLinesCross.Count) c++;
                    }
                }
                // Clamps the upper index to the last entry of arrLinesCross.
                if (c > (arrLinesCross.Count - 1))
                {
                    c = arrLinesCross.Count - 1;
                }
            }


            Cur_wd1 = pos.wd1;
            Cur_wd2 = pos.wd2;

            where = String.Format("WHERE {0}>={1} AND {0}<={2} AND {3}>={4} AND {3}<={5}",
             param2.m_Base_wd1, arrLinesIn[b], arrLinesIn[a], param2.m_Base_wd2, arrLinesCross[d], arrLinesCross[c]);
            // Because the lists are sorted ascending, entries b and a (and d and c) give the lower
            // and upper bounds of inclusive ranges on the two grid-number columns.
            arr = GetOneTrace(where);

            // If GetOneTrace did not set FileHeaderBytes, the header of the first cached file is
            // used.
            if (FileHeaderBytes == null)
            {
                FileHeaderBytes = new byte[3600];
                FileBase_Stru fb = (FileBase_Stru)arrFileNames[0];
                sy.GetFormat(fb.name);
                FORMAT = fb.format;
                sy.FileHeaderBytes.CopyTo(FileHeaderBytes, 0);
            }
            return arr;
        }

        /// <summary>
        /// Lists the distinct values of column PoleName in ascending order by stepping. It starts
        /// at MIN, repeatedly asks for the smallest value above the current one until MAX is
        /// reached, and then adds MAX. For values 3, 5 and 9 the list is 3, 5, 9; for a single
        /// value 7 the loop does not run and the list is just 7. MIN and MAX both 0 is treated as
        /// no data and returns null. Each step is one query, so the cost is one round trip per
        /// distinct value.
        /// </summary>
        public ArrayList GetPVPPnums(string PoleName)
        {
            ArrayList arr = new ArrayList();
            int ma = 0, mi = 0;
            ConnStr = "Integrated Security=true;Asynchronous Processing=true;Data Source="
                    + Serv_Name + ";Database = " + Base_Name +
                    ";Connection Timeout=1000";
            SqlConnection oConn = new SqlConnection(ConnStr);
            if (oConn == null) return null;
            // The connection is opened outside the try blocks, so a failed open propagates to the
            // caller.
            oConn.Open();
            try
            {
                // These index attempts work as in getXYArr, here on m_Base_wd1 and on PoleName;
                // the index on PoleName serves the MIN queries with PoleName > x below.
                String sSQL = String.Format("CREATE INDEX IX_wd{0} ON Headers ({0})", param2.m_Base_wd1);
                SqlCommand command = new SqlCommand(sSQL, oConn);
                IAsyncResult result = command.BeginExecuteNonQuery();
                while (!result.IsCompleted)
                {
                    System.Threading.Thread.Sleep(100);
                }
                command.EndExecuteNonQuery(result);
            }
            catch (SqlException SQLexc)
            {
                string err = "Error Index" + SQLexc.ToString();
            }
            try
            {
                String sSQL = String.Format("CREATE INDEX IX_wd{0} ON Headers ({0})", PoleName);
                SqlCommand command = new SqlCommand(sSQL, oConn);
                IAsyncResult result = command.BeginExecuteNonQuery();
                while (!result.IsCompleted)
                {
                    System.Threading.Thread.Sleep(100);
                }
                command.EndExecuteNonQuery(result);
            }
            catch (SqlException SQLexc)
            {
                string err = "Error Index" + SQLexc.ToString();
            }

            try
            {
                string sSQL = String.Format("SELECT MIN({0}),MAX({0}) FROM Headers", PoleName);

                SqlCommand oCmd = new SqlCommand(sSQL, oConn);
                IAsyncResult oResult = oCmd.BeginExecuteReader();
                oResult.AsyncWaitHandle.WaitOne();
                SqlDataReader oReader = oCmd.EndExecuteReader(oResult);

                if (oReader.Read())
                {
                    mi = Convert.ToInt32((oReader.GetValue(0)).ToString());
                    ma = Convert.ToInt32((oReader.GetValue(1)).ToString());
                }
                oCmd.Cancel();
                oReader.Close();
                oReader.Dispose();
                oCmd.Dispose();
                if (ma == mi && ma == 0)
                {
                    string caption = "Error Detected in GetPVPPnums";
                    MessageBoxButtons btn = MessageBoxButtons.OK;
                    DialogResult dlg = MessageBox.Show("ma = mi for PoleName", caption, btn);
                    oConn.Close();
                    return null;
                }
                while (mi < ma)
                {
                    arr.Add(mi);
                    sSQL = String.Format("SELECT MIN({0}) FROM Headers WHERE {0}>{1}",
                        PoleName, mi);

                    oCmd = new SqlCommand(sSQL, oConn);
                    IAsyncResult oResult2 = oCmd.BeginExecuteReader();
                    oResult2.AsyncWaitHandle.WaitOne();
                    oReader = oCmd.EndExecuteReader(oResult2);

                    if (oReader.Read())
                    {
                        mi = Convert.ToInt32((oReader.GetValue(0)).ToString());
                    }
                    oCmd.Cancel();
                    oReader.Close();
                    oReader.Dispose();
                    oCmd.Dispose();
                }
                oConn.Close();
                oConn.Dispose();
                arr.Add(ma);
            }
            catch (Exception Exc)
            {
                string caption = "Error Detected in GetPVPPnums";
                MessageBoxButtons btn = MessageBoxButtons.OK;
                DialogResult dlg = MessageBox.Show(Exc.ToString(), caption, btn);
                return null;

            }
            return arr;
        }

        /// <summary>
        /// Reads the traces of the rows matching NamePole, which is a whole SQL condition appended
        /// after WHERE, such as PVline=12. Positions are collected in arrPos, then each trace is
        /// read with sy.GetOneTracePos, with GetFormat called again whenever the file id changes.
        /// FileHeaderBytes is filled from the first cached file if it is still null. Errors show a
        /// message and return the traces read so far.
        /// </summary>
        public ArrayList GetOnePV(string NamePole)
        {
            ArrayList arr = new ArrayList();
            string wher = "";
            FilePos_Stru pos = new FilePos_Stru();
            arr.Clear();
            wher = "WHERE " + NamePole;
            ConnStr = "Integrated Security=true;Asynchronous Processing=true;Data Source="
                    + Serv_Name + ";Database = " + Base_Name +
                    ";Connection Timeout=1000";

            // File names are needed to resolve file_id, and the first one is used to fill
            // FileHeaderBytes.
            if (arrFileNames.Count == 0)
            {
                GetFileList();
            }
            if (FileHeaderBytes == null)
            {
                FileHeaderBytes = new byte[3600];
                FileBase_Stru fb = (FileBase_Stru)arrFileNames[0];
                sy.GetFormat(fb.name);
                sy.FileHeaderBytes.CopyTo(FileHeaderBytes, 0);
            }
            SqlConnection oConn = new SqlConnection(ConnStr);
            if (oConn == null) return arr;

            oConn.Open();
            try
            {
                String sSQL = "SELECT file_id, trace_offset FROM Headers "
                              + wher;
                SqlCommand oCmd = new SqlCommand(sSQL, oConn);

                IAsyncResult oResult = oCmd.BeginExecuteReader();
                oResult.AsyncWaitHandle.WaitOne();
                SqlDataReader oReader = oCmd.EndExecuteReader(oResult);

                int id = -1;
                while (oReader.Read())
                {
                    pos.id = oReader.GetInt32(0);
                    pos.pos = oReader.GetInt64(1);
                    if (pos.id != id)
                    {
                        id = pos.id;
                        pos.name = GetIdName(pos.id);
                    }
                    arrPos.Add(pos);
                }
                oCmd.Cancel();
                oReader.Close();
                oReader.Dispose();
                oCmd.Dispose();
                oConn.Close();
                oConn.Dispose();
            }
            catch (Exception Exc)
            {
                string caption = "Error Detected in GetOnePV";
                MessageBoxButtons btn = MessageBoxButtons.OK;
                DialogResult dlg = MessageBox.Show(Exc.ToString(), caption, btn);
                return arr;
            }
            if (arrPos.Count == 0)
            {
                string caption = "Error Detected in GetOnePV";
                string text = "No Traces, arrPos empty";
                MessageBoxButtons btn = MessageBoxButtons.OK;
                DialogResult dlg = MessageBox.Show(text, caption, btn);
                return arr;
            }
            IEnumerator myEnumerator = arrPos.GetEnumerator();
            int id1 = -1;
            myEnumerator.MoveNext();
            pos = (FilePos_Stru)myEnumerator.Current;
            StreamReader strm = new StreamReader(pos.name);
            IEnumerator formatEnum = arrPos.GetEnumerator();
            id1 = -1;
            while (formatEnum.MoveNext())
            {
                pos = (FilePos_Stru)formatEnum.Current;
                if (id1 != pos.id)
                {
                    id1 = pos.id;
                    sy.BinHeaderLen = 0;
                    sy.BinHeader = null;
                }
                if (sy.BinHeaderLen == 0)
                {
                    FileNameForAnomal = pos.name;
                    bool rr = sy.GetFormat(pos.name);
                    if (rr == false)
                    {
                        string caption = "Error Detected in GetOnePV";
                        string text = "Can't GetFormat for file " + pos.name;
                        MessageBoxButtons btn = MessageBoxButtons.OK;
                        DialogResult dlg = MessageBox.Show(text, caption, btn);
                        strm.Close();
                        return arr;
                    }
                }
                if (strm != null)
                {
                    strm.BaseStream.Seek(pos.pos, SeekOrigin.Begin);
                    Trass tras = sy.GetOneTracePos(pos.name, pos.pos);
                    arr.Add(tras);
                }
            }
            strm.Close();
            arrPos.Clear();
            return arr;
        }

        /// <summary>
        /// Returns the sorted distinct file ids from Files, filtered by param2.m_Limit when that is
        /// set, so m_Limit has to be a condition that is valid on Files here. Values typed Int32 or
        /// Int64 are kept, with Int64 narrowed to int; any other type is skipped. SQL errors are
        /// dropped and the list read so far is returned, and the finally block closes the
        /// connection.
        /// </summary>
        public ArrayList GetFileIDS()
        {
            ArrayList arr = new ArrayList();
            ConnStr = "Integrated Security=true;Asynchronous Processing=true;Data Source="
                   + Serv_Name + ";Database = " + Base_Name;
            SqlConnection oConn = new SqlConnection(ConnStr);
            if (oConn == null) return null;
            oConn.Open();
            try
            {
                String sSQL;
                sSQL = String.Format("SELECT DISTINCT file_id FROM Files");
                if (param2.m_Limit != null)
                {
                    if (param2.m_Limit.Length > 0)
                    {
                        sSQL += " WHERE ";
                        sSQL += param2.m_Limit;
                    }
                }
                SqlCommand oCmd = new SqlCommand(sSQL, oConn);

                IAsyncResult oResult = oCmd.BeginExecuteReader();
                oResult.AsyncWaitHandle.WaitOne();
                SqlDataReader oReader = oCmd.EndExecuteReader(oResult);

                while (oReader.Read())
                {
                    Type val = oReader.GetValue(0).GetType();
                    if (val.Name == "Int32")
                    {
                        int vall = Convert.ToInt32((oReader.GetValue(0)).ToString());
                        arr.Add(vall);
                    }
                    if (val.Name == "Int64")
                    {
                        long vall = Convert.ToInt64((oReader.GetValue(0)).ToString());
                        arr.Add((int)vall);
                    }
                }
                arr.Sort();
                oCmd.Cancel();
                oReader.Close();
                oReader.Dispose();
                oCmd.Dispose();
            }
            catch (SqlException sqlexc)
            {
                string err = "Error GetXYBins::" + sqlexc.ToString();

            }
            finally
            {
                oConn.Close();
            }
            return arr;
        }

        /// <summary>
        /// Returns the sorted distinct values of column Name in Headers, restricted by
        /// param2.m_Limit when that is non-empty. Real values become float and smallint or int
        /// values become int; other types and NULL are skipped. A column has a single SQL type, so
        /// all entries share one CLR type and Sort can compare them. SQL errors are dropped,
        /// leaving an empty or partial, unsorted list.
        /// </summary>
        public ArrayList GetXYBins(string Name)
        {
            ArrayList arr = new ArrayList();
            ConnStr = "Integrated Security=true;Asynchronous Processing=true;Data Source="
                   + Serv_Name + ";Database = " + Base_Name;
            SqlConnection oConn = new SqlConnection(ConnStr);
            if (oConn == null) return null;
            oConn.Open();
            try
            {
                String sSQL;
                sSQL = String.Format("SELECT DISTINCT {0} FROM Headers", Name);
                if (param2.m_Limit != null)
                {
                    if (param2.m_Limit.Length > 0)
                    {
                        sSQL += " WHERE ";
                        sSQL += param2.m_Limit;
                    }
                }
                SqlCommand oCmd = new SqlCommand(sSQL, oConn);

                IAsyncResult oResult = oCmd.BeginExecuteReader();
                oResult.AsyncWaitHandle.WaitOne();
                SqlDataReader oReader = oCmd.EndExecuteReader(oResult);

                while (oReader.Read())
                {
                    Object val = oReader.GetValue(0);
                    if (val.GetType() == Type.GetType("System.Single"))
                    {
                        float vall = Convert.ToSingle((oReader.GetValue(0)).ToString());
                        arr.Add(vall);
                    }
                    if (val.GetType() == Type.GetType("System.Int16"))
                    {
                        // The Convert.ToInt16 result is widened to int, so smallint and int
                        // columns produce the same element type.
                        int vall = Convert.ToInt16((oReader.GetValue(0)).ToString());
                        arr.Add(vall);
                    }
                    if (val.GetType() == Type.GetType("System.Int32"))
                    {
                        int vall = Convert.ToInt32((oReader.GetValue(0)).ToString());
                        arr.Add(vall);
                    }
                }
                arr.Sort();
                oCmd.Cancel();
                oReader.Close();
                oReader.Dispose();
                oCmd.Dispose();
            }
            catch (SqlException sqlexc)
            {
                string err = "Error GetXYBins::" + sqlexc.ToString();

            }
            finally
            {
                oConn.Close();
            }
            return arr;
        }

        /// <summary>
        /// Estimates the bin spacing and the grid origin from the corner bins. It takes MIN and MAX
        /// of Xbin and Ybin over positive bins, then the source-receiver midpoint of one trace at
        /// each corner: bin (minX, minY) becomes x0, y0, while (maxX, minY) and (minX, maxY) give
        /// the far ends of the two axes. dx is the distance from the origin to the first far end
        /// divided by the number of Xbin steps, and dy is found the same way along Ybin. Returns
        /// false only on a SqlException.
        /// </summary>
        public bool GetDeltaOneBin(ref int dx, ref int dy, ref int x0, ref int y0)
        {
            ConnStr = "Integrated Security=true;Asynchronous Processing=true;Data Source="
                + Serv_Name + ";Database = " + Base_Name +
                ";Connection Timeout=1000";
            SqlConnection oConn = new SqlConnection(ConnStr);
            if (oConn == null) return false;
            oConn.Open();
            int x11 = 0, x21 = 0, y11 = 0, y21 = 0, xx1 = 0;
            int x12 = 0, x22 = 0, xx2 = 0, x0l = 0, y0l = 0;
            int xMax = 0, yMax = 0, xc1 = 0, yc1 = 0, xc2 = 0, yc2 = 0;
            try
            {
                string sSQL;
                // Rows with a zero or negative bin number are left out of the corner search.
                sSQL = String.Format("SELECT MIN({0}),MAX({0}),MIN({1}),MAX({1}) FROM Headers WHERE (Xbin>0 AND Ybin>0)", "Xbin", "Ybin");

                SqlCommand oCmd = new SqlCommand(sSQL, oConn);
                SqlDataReader oReader = oCmd.ExecuteReader();
                if (oReader.Read())
                {
                    x11 = Convert.ToInt32((oReader.GetValue(0)).ToString());
                    x21 = Convert.ToInt32((oReader.GetValue(1)).ToString());
                    y11 = Convert.ToInt32((oReader.GetValue(2)).ToString());
                    y21 = Convert.ToInt32((oReader.GetValue(3)).ToString());
                }
                oCmd.Cancel();
                oReader.Close();
                oReader.Dispose();
                oCmd.Dispose();

                sSQL = String.Format("SELECT SouseX, SouseY, ReceivX, ReceivY FROM Headers WHERE (Xbin={0} AND Ybin={1})",
                    x11, y11);

                oCmd = new SqlCommand(sSQL, oConn);
                IAsyncResult oResult = oCmd.BeginExecuteReader();
                oResult.AsyncWaitHandle.WaitOne();
                oReader = oCmd.EndExecuteReader(oResult);

                if (oReader.Read())
                {
                    xx1 = Convert.ToInt32((oReader.GetValue(0)).ToString());
                    xx2 = Convert.ToInt32((oReader.GetValue(1)).ToString());
                    x12 = Convert.ToInt32((oReader.GetValue(2)).ToString());
                    x22 = Convert.ToInt32((oReader.GetValue(3)).ToString());
                    // The midpoint of source and receiver is computed in integer arithmetic:
                    // SouseX 1001 and ReceivX 2000 give 1500. A corner bin with no trace leaves
                    // its midpoint at 0, 0.
                    x0l = (xx1 + x12) / 2;
                    y0l = (xx2 + x22) / 2;
                    x0 = x0l;
                    y0 = y0l;


                }
                oCmd.Cancel();
                oReader.Close();
                oReader.Dispose();
                oCmd.Dispose();

                sSQL = String.Format("SELECT SouseX, SouseY, ReceivX, ReceivY FROM Headers WHERE (Xbin={0} AND Ybin={1})",
                    x21, y21);

                oCmd = new SqlCommand(sSQL, oConn);
                IAsyncResult oResult2 = oCmd.BeginExecuteReader();
                oResult2.AsyncWaitHandle.WaitOne();
                oReader = oCmd.EndExecuteReader(oResult2);

                if (oReader.Read())
                {
                    xx1 = Convert.ToInt32((oReader.GetValue(0)).ToString());
                    xx2 = Convert.ToInt32((oReader.GetValue(1)).ToString());
                    x12 = Convert.ToInt32((oReader.GetValue(2)).ToString());
                    x22 = Convert.ToInt32((oReader.GetValue(3)).ToString());
                    xMax = (xx1 + x12) / 2;
                    yMax = (xx2 + x22) / 2;
                }
                oCmd.Cancel();
                oReader.Close();
                oReader.Dispose();
                oCmd.Dispose();

                sSQL = String.Format("SELECT SouseX, SouseY, ReceivX, ReceivY FROM Headers WHERE (Xbin={0} AND Ybin={1})",
                    x21, y11);

                oCmd = new SqlCommand(sSQL, oConn);
                IAsyncResult oResult3 = oCmd.BeginExecuteReader();
                oResult3.AsyncWaitHandle.WaitOne();
                oReader = oCmd.EndExecuteReader(oResult3);

                if (oReader.Read())
                {
                    xx1 = Convert.ToInt32((oReader.GetValue(0)).ToString());
                    xx2 = Convert.ToInt32((oReader.GetValue(1)).ToString());
                    x12 = Convert.ToInt32((oReader.GetValue(2)).ToString());
                    x22 = Convert.ToInt32((oReader.GetValue(3)).ToString());
                    xc1 = (xx1 + x12) / 2;
                    yc1 = (xx2 + x22) / 2;
                }
                oCmd.Cancel();
                oReader.Close();
                oReader.Dispose();
                oCmd.Dispose();

                sSQL = String.Format("SELECT SouseX, SouseY, ReceivX, ReceivY FROM Headers WHERE (Xbin={0} AND Ybin={1})",
                    x11, y21);

                oCmd = new SqlCommand(sSQL, oConn);
                IAsyncResult oResult4 = oCmd.BeginExecuteReader();
                oResult4.AsyncWaitHandle.WaitOne();
                oReader = oCmd.EndExecuteReader(oResult4);

                if (oReader.Read())
                {
                    xx1 = Convert.ToInt32((oReader.GetValue(0)).ToString());
                    xx2 = Convert.ToInt32((oReader.GetValue(1)).ToString());
                    x12 = Convert.ToInt32((oReader.GetValue(2)).ToString());
                    x22 = Convert.ToInt32((oReader.GetValue(3)).ToString());
                    xc2 = (xx1 + x12) / 2;
                    yc2 = (xx2 + x22) / 2;
                }
                oCmd.Cancel();
                oReader.Close();
                oReader.Dispose();
                oCmd.Dispose();
                // For origin (1000, 2000) and far end (1300, 2400) the distance is 500; with Xbin
                // running from 1 to 11 that is 10 steps, so dx is 50. A zero distance or a single
                // Xbin value gives 0 instead of dividing.
                double dif = (xc1 - x0l) * (xc1 - x0l) + (yc1 - y0l) * (yc1 - y0l);
                if (dif != 0.0f && (x21 - x11) != 0)
                {
                    dx = (int)System.Math.Round(System.Math.Sqrt(dif) / (x21 - x11));
                }
                else
                {
                    dx = 0;
                }
                dif = (xc2 - x0l) * (xc2 - x0l) + (yc2 - y0l) * (yc2 - y0l);
                if (dif != 0.0f && (y21 - y11) != 0)
                {
                    dy = (int)System.Math.Round(System.Math.Sqrt(dif) / (y21 - y11));
                }
                else
                {
                    dy = 0;
                }

            }
            catch (SqlException sqlexc)
            {
                string err = "Error GetDeltaOneBin" + sqlexc.ToString();
                return false;
            }
            finally
            {
                oConn.Close();
            }
            return true;
        }

        /// <summary>
        /// Reads all traces in a block of bins centred on XB, YB, ordered by Xbin then Ybin. The
        /// half-sizes use integer division, so Xsize 1 selects only XB and Xsize 4 selects XB-2 to
        /// XB+2, five bins. Returns null when no trace lies in the block.
        /// </summary>
        public ArrayList GetOneBin(int XB, int YB, int Xsize, int Ysize)
        {
            int Xb = XB - Xsize / 2;
            int Xe = XB + Xsize / 2;
            int Yb = YB - Ysize / 2;
            int Ye = YB + Ysize / 2;
            sy.cgs = cgs;
            string where = String.Format("WHERE {0}>={1} AND {0}<={2} AND {3}>={4} AND {3}<={5} ORDER BY Xbin, Ybin",
                "Xbin", Xb, Xe, "Ybin", Yb, Ye);
     
            ArrayList al = GetOneTrace(where);
            return al;
        }

        /// <summary>
        /// Estimates the bin grid from source-receiver midpoints: origin MinX and MinY, spacing DX
        /// and DY, and angle alf in radians. The origin starts at the midpoint nearest (0, 0),
        /// found by minimising the squared length of source plus receiver, which is twice the
        /// midpoint. Up to MaxN rows are then read in table order, and the step between each
        /// midpoint and the previous one is recorded; DX and alf come from the values mm.median
        /// returns for these steps. Returns false only on a SqlException.
        /// </summary>
        public bool GetBinsSizes(ref float DX, ref float DY, ref int MinX, ref int MinY, ref double alf, int MaxN)
        {
            Math1 mm = new Math1();
            long x1 = 0, y1 = 0, x2 = 0, y2 = 0, MinKey = 0;
            double xc = 0.0f, yc = 0.0f, xc0 = 0.0f, yc0 = 0.0f;
            int count = 0;
            float x, y;
            float[] ar1, ar2;
            float[] k;
            ArrayList al1 = new ArrayList(), al2 = new ArrayList();

            ConnStr = "Integrated Security=true;Asynchronous Processing=true;Data Source="
                   + Serv_Name + ";Database = " + Base_Name +
                   ";Connection Timeout=1000";
            SqlConnection oConn = new SqlConnection(ConnStr);
            if (oConn == null) return false;
            oConn.Open();
            try
            {

                // Both sides of the comparison use the same scale factor, so it changes no
                // ordering; if several rows tie, the first Index0 read is used.
                string sSQL = "SELECT Index0 FROM Headers WHERE (0.000000001*(SouseX+ReceivX)*(SouseX+ReceivX) + 0.000000001*(SouseY+ReceivY)*(SouseY+ReceivY))=(SELECT MIN( 0.000000001*(SouseX+ReceivX)*(SouseX+ReceivX) + 0.000000001*(SouseY+ReceivY)*(SouseY+ReceivY)) FROM Headers)";

                SqlCommand oCmd = new SqlCommand(sSQL, oConn);
                IAsyncResult result = oCmd.BeginExecuteReader();
                result.AsyncWaitHandle.WaitOne();
                SqlDataReader oReader = oCmd.EndExecuteReader(result);
                if (oReader.Read())
                {
                    MinKey = Convert.ToInt64(oReader.GetValue(0).ToString());
                }
                oCmd.Cancel();
                oReader.Close();
                oReader.Dispose();
                oCmd.Dispose();

                string sKey = MinKey.ToString();


                sSQL = string.Format("SELECT SouseX,SouseY,ReceivX,ReceivY FROM Headers WHERE Index0=" + sKey);
                oCmd = new SqlCommand(sSQL, oConn);
                IAsyncResult r = oCmd.BeginExecuteReader();
                r.AsyncWaitHandle.WaitOne();
                oReader = oCmd.EndExecuteReader(r);
                if (oReader.Read())
                {
                    int x11 = Convert.ToInt32((oReader.GetValue(0)).ToString());
                    int x22 = Convert.ToInt32((oReader.GetValue(1)).ToString());
                    int y11 = Convert.ToInt32((oReader.GetValue(2)).ToString());
                    int y22 = Convert.ToInt32((oReader.GetValue(3)).ToString());
                    // x11 and y11 are SouseX and ReceivX, and x22 and y22 are SouseY and ReceivY,
                    // so MinX, MinY is the midpoint of that trace.
                    MinX = (int)(0.5f * (x11 + y11));
                    MinY = (int)(0.5f * (x22 + y22));
                }
                oCmd.Cancel();
                oReader.Close();
                oReader.Dispose();
                oCmd.Dispose();

                sSQL = string.Format("SELECT SouseX,SouseY,ReceivX,ReceivY FROM Headers");
                oCmd = new SqlCommand(sSQL, oConn);
                IAsyncResult r3 = oCmd.BeginExecuteReader();
                r3.AsyncWaitHandle.WaitOne();
                oReader = oCmd.EndExecuteReader(r3);
                // Read is evaluated before the count test, so MaxN 3 reads three rows, records two
                // steps, and stops at the fourth Read.
                while (oReader.Read() && count < MaxN)
                {
                    x1 = Convert.ToInt32((oReader.GetValue(0)).ToString());
                    y1 = Convert.ToInt32((oReader.GetValue(1)).ToString());
                    x2 = Convert.ToInt32((oReader.GetValue(2)).ToString());
                    y2 = Convert.ToInt32((oReader.GetValue(3)).ToString());

                    xc = 0.5 * (x1 + x2);
                    yc = 0.5 * (y1 + y2);

                    if (count == 0)
                    {
                        xc0 = xc;
                        yc0 = yc;
                        count++;
                    }
                    else
                    {
                        x = (float)(xc - xc0);
                        y = (float)(yc - yc0);
                        xc0 = xc;
                        yc0 = yc;
                        al1.Add(x);
                        al2.Add(y);
                        count++;
                    }
                }
                oCmd.Cancel();
                oReader.Close();
                oReader.Dispose();
                oCmd.Dispose();
                int nSteps = al1.Count;
                ar1 = new float[nSteps];
                ar2 = new float[nSteps];
                k = new float[nSteps];
                al1.CopyTo(ar1);
                al2.CopyTo(ar2);
                al1.Clear();
                al2.Clear();
                float med1 = mm.median(ar1);
                float med2 = mm.median(ar2);
                // DX is the length of the vector formed from the two component values that
                // mm.median returns.
                DX = (float)System.Math.Sqrt(med1 * med1 + med2 * med2);
                for (int i = 0; i < ar1.Length; i++)
                {
                    // k holds the slope of each step. A zero x step gives infinity, or NaN when
                    // both components are zero, rather than an exception.
                    k[i] = ar2[i] / ar1[i];
                }
                float kav = mm.median(k);
                // alf is the arctangent of the slope value that mm.median returns, so it lies
                // between -pi/2 and pi/2.
                alf = System.Math.Atan(kav);

                // The origin moves back by half of DX along the direction alf.
                MinX = (int)(MinX - 0.5 * DX * System.Math.Cos(alf));
                MinY = (int)(MinY - 0.5 * DX * System.Math.Sin(alf));

                count = 0;
                for (int i = 0; i < k.Length; i++)
                {
                    // Only steps more than twice as steep as kav in absolute value are kept for
                    // DY; an infinite slope passes this test and a NaN one does not.
                    if (!(System.Math.Abs(k[i]) > System.Math.Abs(2 * kav)))
                    {
                        continue;
                    }
                    al1.Add(ar1[i]);
                    al2.Add(ar2[i]);
                }

                ar1 = null;
                ar2 = null;
                if (al1.Count > 0)
                {
                    nSteps = al1.Count;
                    ar1 = new float[nSteps];
                    ar2 = new float[nSteps];
                    al1.CopyTo(ar1);
                    al2.CopyTo(ar2);
                    med1 = mm.median(ar1);
                    med2 = mm.median(ar2);
                    // DY is the length of the combined result of those steps times sin(alf); when
                    // no step qualifies, DY keeps its incoming value.
                    med2 = (float)System.Math.Sqrt(med1 * med1 + med2 * med2);
                    DY = (float)(med2 * System.Math.Sin(alf));
                }

                al1.Clear();
                al2.Clear();
                ar1 = null;
                ar2 = null;
                k = null;
            }
            catch (SqlException Sqle)
            {
                string err = "Error GetBinsSizes" + Sqle.ToString();
                return false;
            }
            finally
            {
                oConn.Close();
            }
            return true;
        }

        /// <summary>
        /// Runs the stored procedure Test_Proc on the current database through ExecuteScalar and
        /// discards its result; SQL errors are dropped.
        /// </summary>
        public void RecountBins2()
        {
            GeomStruct bins = cgs.Gpar;
            try
            {
                ConnStr = "Integrated Security=true;Asynchronous Processing=true;Data Source="
                    + Serv_Name + ";Database = " + Base_Name;
                SqlConnection oConn = new SqlConnection(ConnStr);
                if (oConn == null) return;
                oConn.Open();
                string sAlf = bins.bin_alf.ToString().Replace(',', '.');
                string sSQL = String.Format("CountBins({0},{1},{2},{3},{4},{5},{6}",bins.bin_MinX,bins.bin_MinY,
                    sAlf, (int)bins.bin_DX, (int)bins.bin_DY, bins.bin_X1, bins.bin_Y1);

                    
                SqlCommand oCmd = new SqlCommand(sSQL, oConn);
                    
                    oCmd.CommandType = System.Data.CommandType.StoredProcedure;
                    oCmd.CommandText = "Test_Proc";
                    
                    oCmd.ExecuteScalar();
                    oConn.Close();

            }
            catch (SqlException Sqle)
            {
                string err = "Error GetBinsSizes" + Sqle.ToString();
            }
        }

        /// <summary>
        /// Recomputes Xbin and Ybin for every Headers row from its source-receiver midpoint and the
        /// grid in cgs.Gpar, paging through Index0 in windows of 10000. Each row's midpoint is
        /// shifted by bin_MinX and bin_MinY, rotated by -bin_alf onto the grid axes, turned into
        /// bin numbers offset by bin_X1 and bin_Y1, and written back with one UPDATE per row. SQL
        /// errors stop the pass silently, and rows already updated keep their new values.
        /// </summary>
        public void RecountBins()
        {
            GeomStruct bins = cgs.Gpar;
            long i1 = 0, d = 10000, i2 = d;

            SqlConnection oConn = null;
            SqlDataAdapter admin = null;
            SqlCommandBuilder build = null;
            SqlCommand prj_upd = null;
            string sSQL, sWher;
            try
            {
                ConnStr = "Integrated Security=true;Asynchronous Processing=true;Data Source="
                     + Serv_Name + ";Database = " + Base_Name;
                oConn = new SqlConnection(ConnStr);
                if (oConn == null) return;
                oConn.Open();
                
                sSQL = "SELECT * FROM dbo.Headers";
                admin = new SqlDataAdapter(sSQL, oConn);
                build = new SqlCommandBuilder(admin);
                build.QuotePrefix = "[";
                build.QuoteSuffix = "]";
                // SqlCommandBuilder derives the UPDATE from the SELECT * schema and needs the
                // primary key Index0 to build its WHERE clause.
                prj_upd = build.GetUpdateCommand();

                DataSet myds = new DataSet();
                admin.UpdateCommand = prj_upd;

                DataColumn myCol = new DataColumn();

                i1 = 0;
                i2 = d ;
                while (true)
                {
                    // Windows are open at both ends: the first takes Index0 1 to 9999, then i1
                    // becomes 9999 and i2 20000, giving 10000 to 19999. The loop stops at the
                    // first window with no rows, so a gap of a whole window in Index0 ends the
                    // pass.
                    sWher = "SELECT * FROM dbo.Headers WHERE Index0>" + i1.ToString() + " AND Index0<" + i2.ToString();
                    SqlCommand prj_ins = new SqlCommand(sWher, oConn);
                    admin.SelectCommand = prj_ins;
                    // myds is reused for every window, and its table is cleared after each one, so
                    // only the current rows are updated.
                    admin.Fill(myds, "Headers");
                    DataRowCollection rows = myds.Tables[0].Rows;
                    if ( rows.Count == 0) break;
                    IEnumerator myEnumerator = rows.GetEnumerator();
                    while (myEnumerator.MoveNext())
                    {

                        DataRow myRow = (DataRow)myEnumerator.Current;
                        myCol = myds.Tables[0].Columns["SouseX"];
                        // The (int) casts unbox, so these four columns must be Int in Headers; a
                        // SmallInt or Real column throws InvalidCastException, which the
                        // SqlException catch does not take.
                        int Sx = (int)myRow[myCol];
                        myCol = myds.Tables[0].Columns["SouseY"];
                        int Sy = (int)myRow[myCol];
                        myCol = myds.Tables[0].Columns["ReceivX"];
                        int Rx = (int)myRow[myCol];
                        myCol = myds.Tables[0].Columns["ReceivY"];
                        int Ry = (int)myRow[myCol];
                        int XP,YP;
                        XP = bins.bin_X1;
                        YP = bins.bin_Y1;
                        // (Sx + Rx) / 2 divides in integers before the float conversion: 101 and
                        // 200 give 150.
                        float x1 = (Sx + Rx) / 2 - bins.bin_MinX;
                        float y1 = (Sy + Ry) / 2 - bins.bin_MinY;
                        // This is a rotation by -bin_alf: kx is the component along the grid's
                        // first axis and ky the component along the second.
                        double kx = x1 * System.Math.Cos(bins.bin_alf) + y1 * System.Math.Sin(bins.bin_alf);
                        double ky = -x1 * System.Math.Sin(bins.bin_alf) + y1 * System.Math.Cos(bins.bin_alf);

                        // A kx at or above 0 gets half a bin added, while a negative kx gives |kx|
                        // minus half a bin. With bin_DX 25 and bin_X1 1, kx 60 gives XP 72 and bin
                        // 3, and kx -60 gives XP 47 and bin 2.
                        if (kx >= 0)
                        {
                            XP = (int)(kx + 0.5 * bins.bin_DX);
                        }
                        else
                            XP = (int)(-0.5 * bins.bin_DX - kx);
                        if (ky >= 0)
                        {
                            YP = (int)(ky + 0.5f * bins.bin_DY);
                        }
                        else
                            YP = (int)(-ky - 0.5f * bins.bin_DY);

                        int XPB = (int)(XP / bins.bin_DX + bins.bin_X1);
                        int YPB = (int)(YP / bins.bin_DY + bins.bin_Y1);

                        myCol = myds.Tables[0].Columns["Xbin"];
                        myRow[myCol] = XPB;
                        myCol = myds.Tables[0].Columns["Ybin"];
                        myRow[myCol] = YPB;
                        // Update runs once per row; because a successful Update accepts the
                        // changes, each call sends only the row just changed.
                        admin.Update(myds, "Headers");
                    }
                    myds.Tables[0].Clear();
                    rows.Clear();
                    prj_ins.Cancel();
                    prj_ins.Dispose();
                    i1 = i2 - 1;
                    i2 += d;
                }
            }
            catch (SqlException Sqle)
            {
                string err = "Error GetBinsSizes" + Sqle.ToString();
            }
            finally
            {
                if (oConn != null) oConn.Close();
            }
        }

        /// <summary>
        /// Reads MIN and MAX of Distance over Headers, restricted by wher when it is non-empty,
        /// into mi1 and ma1. On a SqlException both keep the values the caller passed in.
        /// </summary>
        public void GetMaxMinOffset(ref int ma1, ref int mi1, string wher)
        {
            ConnStr = "Integrated Security=true;Asynchronous Processing=true;Data Source="
                   + Serv_Name + ";Database = " + Base_Name +
                   ";Connection Timeout=1000";
            SqlConnection oConn = new SqlConnection(ConnStr);
            if (oConn == null) return;
            oConn.Open();
            try
            {
                string sSQL;
                sSQL = String.Format("SELECT MIN(Distance),MAX(Distance) FROM Headers");
                if (wher.Length > 0)
                {
                    sSQL += " WHERE " + wher;
                }
                SqlCommand oCmd = new SqlCommand(sSQL, oConn);
                IAsyncResult oResult = oCmd.BeginExecuteReader();
                oResult.AsyncWaitHandle.WaitOne();
                SqlDataReader oReader = oCmd.EndExecuteReader(oResult);
                if (oReader.Read())
                {
                    mi1 = Convert.ToInt32((oReader.GetValue(0)).ToString());
                    ma1 = Convert.ToInt32((oReader.GetValue(1)).ToString());
                }
                oCmd.Cancel();
                oReader.Close();
                oReader.Dispose();
                oCmd.Dispose();

            }
            catch (SqlException Sqle)
            {
                string err = "Error GetMaxMinOffset" + Sqle.ToString();
                return;
            }
            finally
            {
                oConn.Close();
            }
        }

        /// <summary>
        /// Works like GetMaxMinOffset but for ReceivX (mi1, ma1) and ReceivY (mi2, ma2), using
        /// ConnStr as built by an earlier call; an empty ConnStr leaves all four values untouched.
        /// </summary>
        public void GetMaxMinCoord(ref long ma1, ref long mi1, ref long ma2, ref long mi2, string wher)
        {
            if (ConnStr.Length == 0) return;
            SqlConnection oConn = new SqlConnection(ConnStr);
            if (oConn == null) return;
            oConn.Open();
            try
            {
                string sSQL;
                sSQL = String.Format("SELECT MIN(ReceivX),MAX(ReceivX),MIN(ReceivY),MAX(ReceivY) FROM Headers");
                if (wher.Length > 0)
                {
                    sSQL += " WHERE " + wher;
                }
                SqlCommand oCmd = new SqlCommand(sSQL, oConn);
                IAsyncResult oResult = oCmd.BeginExecuteReader();
                oResult.AsyncWaitHandle.WaitOne();
                SqlDataReader oReader = oCmd.EndExecuteReader(oResult);
                if (oReader.Read())
                {
                    mi1 = Convert.ToInt64((oReader.GetValue(0)).ToString());
                    ma1 = Convert.ToInt64((oReader.GetValue(1)).ToString());
                    mi2 = Convert.ToInt64((oReader.GetValue(2)).ToString());
                    ma2 = Convert.ToInt64((oReader.GetValue(3)).ToString());
                }
                oCmd.Cancel();
                oReader.Close();
                oReader.Dispose();
                oCmd.Dispose();
            }
            catch (SqlException Sqle)
            {
                string err = "Error GetMaxMinOffset" + Sqle.ToString();
                return;
            }
            finally
            {
                oConn.Close();
            }
        }

        /// <summary>
        /// Calls FreeArrs on every trace in the list but leaves the entries in it; callers clear
        /// the list themselves.
        /// </summary>
        private void arrTrasClear(ArrayList ar)
        {
            for (int i = 0; i < ar.Count; i++)
            {
                ((Trass)ar[i]).FreeArrs();
            }
        }

        /// <summary>
        /// Builds a gather along one line: for each bin number on the line, it picks the trace
        /// whose Distance is closest to offs. wher only chooses the axis: if it names Ybin the walk
        /// is along Xbin, if it names only Xbin the walk is along Ybin, and otherwise it is along
        /// Xbin; lin is the fixed number on the other axis. The bin numbers come from arrXY, which
        /// is fetched through GetXYBins only when it is empty, so a list cached from an earlier
        /// line or axis is reused.
        /// </summary>
        public ArrayList GetOneOffset(int offs, string wher, int lin)
        {
            ArrayList arrOneFold = new ArrayList();
            string wher_line = "";
            int Xbin = 0, Ybin = 0;
            if (wher.Contains("Xbin"))
            {
                wher_line = "Ybin";
            }
            if (wher.Contains("Ybin"))
            {
                wher_line = "Xbin";
            }

            if (wher_line.Length == 0)
            {
                wher_line = "Xbin";
            }
            if (arrXY.Count == 0)
            {
                arrXY = GetXYBins(wher_line);
            }

            for (int i = 0; i < arrXY.Count; i++)
            {
                if (wher_line == "Xbin")
                {
                    Xbin = (int)arrXY[i];
                    Ybin = lin;
                }
                else
                {
                    Ybin = (int)arrXY[i];
                    Xbin = lin;
                }
                // GetOneBin with sizes 1, 1 selects exactly this one bin.
                ArrayList arrOneBin = GetOneBin(Xbin, Ybin, 1, 1);
                if (arrOneBin == null) continue;   // a bin with no traces
                int iAdress = 0;
                // Ties keep the earlier trace. With offs 500 and distances 300, 480 and 530, the
                // gaps are 200, 20 and 30, so the trace at 480 is chosen.
                int min_off = System.Math.Abs(offs - (int)((Trass)arrOneBin[0]).Header["Distance"]);
                for (int j = 0; j < arrOneBin.Count; j++)
                {
                    int m2 = System.Math.Abs(offs - (int)((Trass)arrOneBin[j]).Header["Distance"]);
                    if (m2 < min_off)
                    {
                        min_off = m2;
                        iAdress = j;
                    }
                }
                arrOneFold.Add((Trass)arrOneBin[iAdress]);
                arrOneBin.RemoveAt(iAdress);   // the chosen trace keeps its samples
                // The traces not chosen release their arrays through arrTrasClear before the list
                // is dropped.
                arrTrasClear(arrOneBin);
                arrOneBin.Clear();

            }
            return arrOneFold;
        }

        /// <summary>
        /// For each offset range, finds how wide a square of receiver positions around (x, y) must
        /// be to hold len traces. Range i runs from offs[i-1] to offs[i], starting from 0 for the
        /// first, and is exclusive at both ends, so a Distance equal to a boundary falls in no
        /// range. The half-width grows by dxy per try, and the first width that passes the test is
        /// added, one entry per range. dxy of 0 or less returns null because the window could then
        /// not grow; with len 0 or less the inner loop does not run and the range adds nothing.
        /// </summary>
        public ArrayList GetOffsets(long x, long y, int[] offs, int dxy, int len, string wher)
        {
            ArrayList arrFold2=new ArrayList();
            int max = 0;
            long d, e, f, g;
            d = e = f = g = 0;

            // Uses ConnStr as built by an earlier call.
            if (ConnStr.Length == 0 || dxy <= 0) return null;
            SqlConnection oConn = new SqlConnection(ConnStr);
            if (oConn == null) return null;
            oConn.Open();
            try
            {
                for (int i=0;i<offs.Length;i++)
                {
                    int count = 0;
                    max = offs[i];
                    int min = 0;
                    if (i > 0) min = offs[i - 1];
                    // The traces of this offset range in the whole survey: a window that holds
                    // them all ends the widening, even short of len.
                    SqlCommand oAll = new SqlCommand("SELECT COUNT(*) FROM Headers WHERE " + (wher.Length > 0 ? wher + " AND " : "")
                        + "Distance>@min AND Distance<@max", oConn);
                    oAll.Parameters.AddWithValue("@min", min);
                    oAll.Parameters.AddWithValue("@max", max);
                    long all = Convert.ToInt64(oAll.ExecuteScalar());
                    oAll.Dispose();
                    // count is not reset between widenings, so it sums every window tried, while
                    // found counts only the current one. With len 10 and windows holding 4 and
                    // then 7 traces, count reaches 11 at the second width, and that width is kept.
                    // A range with no traces at all passes found >= all at the first width.
                    for (int j = dxy; count < len; j += dxy)
                    {
                        int found = 0;
                        d = x - j;
                        e = x + j;
                        f = y - j;
                        g = y + j;
                        string comm2 = String.Format("ReceivX>{0} AND ReceivX<{1} AND ReceivY>{2} AND ReceivY<{3} AND Distance>{4} AND Distance<{5}",
                        d,e,f,g,min,max);
                        string sSQL = string.Format("SELECT ReceivX, ReceivY,Distance FROM Headers");
                        if (wher.Length > 0)
                        {
                            sSQL += " WHERE "+wher+" AND "+ comm2;
                        }
                        else
                        {
                            sSQL += " WHERE " + comm2;
                        }
                        SqlCommand oCmd = new SqlCommand(sSQL, oConn);
                        IAsyncResult oResult = oCmd.BeginExecuteReader();
                        oResult.AsyncWaitHandle.WaitOne();
                        SqlDataReader oReader = oCmd.EndExecuteReader(oResult);
                        while (oReader.Read())
                        {
                            count++;
                            found++;
                        }
                        oCmd.Cancel();
                        oReader.Close();
                        oReader.Dispose();
                        oCmd.Dispose();
                        // The half-width of the window around (x, y) is kept for each range.
                        if (count >= len || found >= all)
                        {
                            arrFold2.Add(j);
                            break;
                        }
                    }
                }



            }
            catch (SqlException Sqle)
            {
                string err = "Error GetMaxMinOffset" + Sqle.ToString();
                return null;
            }
            finally
            {
                oConn.Close();
            }
            return arrFold2;
        }

        /// <summary>
        /// Counts the Headers rows in bin xb, yb using ConnStr as built by an earlier call; returns
        /// 0 when ConnStr is empty or on a SQL error. The return inside the try still runs the
        /// finally block that closes the connection.
        /// </summary>
        public int GetNtrasInOneBin(int xb, int yb)
        {
            int val=0;
            if (ConnStr.Length == 0) return 0;
            SqlConnection oConn = new SqlConnection(ConnStr);
            if (oConn == null) return 0;
            oConn.Open();
            string Comm = String.Format("SELECT COUNT(Xbin) FROM Headers WHERE Xbin={0} AND Ybin={1}", 
                    xb, yb);

            try
            {
                SqlCommand oCmd = new SqlCommand(Comm, oConn);
                IAsyncResult oResult = oCmd.BeginExecuteReader();
                oResult.AsyncWaitHandle.WaitOne();
                SqlDataReader oReader = oCmd.EndExecuteReader(oResult);
                if (oReader.Read())
                {
                    val = Convert.ToInt32((oReader.GetValue(0)).ToString());
                }
                oCmd.Cancel();
                oReader.Close();
                oReader.Dispose();
                oCmd.Dispose();
                return val;

            }
            catch (SqlException Sqle)
            {
                string Comm2 = "GetNtrasInOneBin" + Sqle.ToString();
                return 0;
            }
            finally
            {
                oConn.Close();
            }
        }

        /// <summary>
        /// Adds one trace row for FileName at byte offset PosBegin, inserting a Files row first
        /// when the name is not yet registered. The row carries file_id, trace_offset and the
        /// PPline, PPnum, PVline and PVnum header values, so Headers must have those four columns.
        /// Each call fills a DataSet with the whole Headers table before adding its single row, so
        /// the cost of a call grows with the table. Returns false on SQL errors or when the file id
        /// cannot be read back.
        /// </summary>
        public bool AddOneTrace(string FileName, Trass tra, long PosBegin)
        {
            // The file format comes from the trace's Format header entry, converted to int.
            int format = Convert.ToInt32(tra.Header["Format"]);
            FORMAT = format;
            ConnStr = "Integrated Security=true;Asynchronous Processing=true;Data Source="
                 + Serv_Name + ";Database = " + Base_Name;
            SqlConnection oConn = new SqlConnection(ConnStr);
            if (oConn == null) return false;
            SqlCommand oCmdFileInsert = null;
            try
            {
                oConn.Open();

                StringBuilder str = new StringBuilder();
    
                str.Append("VALUES (@file_name,");
                str.Append(format.ToString());
                str.Append(")");
                // The existence check runs through GetFileNamesFromBase on its own connection.
                // When that list cannot be read, the file counts as present and no insert is made,
                // and GetFileID then decides whether the call goes on.
                if (CheckIsFileNameInBase(FileName) == false)
                {
                    oCmdFileInsert = new SqlCommand(@"INSERT INTO Files (file_name, file_format) " + str.ToString(), oConn);
                    oCmdFileInsert.Parameters.AddWithValue("@file_name", FileName);
                    IAsyncResult oResult = oCmdFileInsert.BeginExecuteNonQuery();
                    while (!oResult.IsCompleted)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    oCmdFileInsert.EndExecuteNonQuery(oResult);
                    oCmdFileInsert.Dispose();
                }

                if (arrRowStru == null)
                {
                    arrRowStru = GetRowStruct();
                }
                int id = GetFileID(FileName);
                if (id == 0) return false;

                string sSQL = "SELECT * FROM dbo.Headers";
                SqlDataAdapter admin = new SqlDataAdapter(sSQL, oConn);
                SqlCommandBuilder build = new SqlCommandBuilder(admin);
                build.QuotePrefix = "[";
                build.QuoteSuffix = "]";
                oCmdFileInsert = build.GetInsertCommand();

                DataSet myds = new DataSet();
                admin.Fill(myds, "Headers");
                admin.InsertCommand = oCmdFileInsert;

                DataColumn myCol = new DataColumn();
                IEnumerator rowEnum = arrRowStru.GetEnumerator();

                DataRow myRow = myds.Tables[0].NewRow();
                myCol = myds.Tables[0].Columns["file_id"];
                myRow[myCol] = id;
                myCol = myds.Tables[0].Columns["trace_offset"];
                myRow[myCol] = PosBegin;

                myCol = myds.Tables[0].Columns["PPline"];
                myRow[myCol] = tra.Header["PPline"];
                myCol = myds.Tables[0].Columns["PPnum"];
                myRow[myCol] = tra.Header["PPnum"];
                myCol = myds.Tables[0].Columns["PVline"];
                myRow[myCol] = tra.Header["PVline"];
                myCol = myds.Tables[0].Columns["PVnum"];
                myRow[myCol] = tra.Header["PVnum"];
                myds.Tables[0].Rows.Add(myRow);
                admin.Update(myds, "Headers");
                myds.Tables[0].Clear();
                rowEnum.Reset();
                if (myds.Tables[0].Rows.Count > 0)
                {
                    admin.Update(myds, "Headers");
                    myds.Tables[0].Clear();
                }
                myCol.Dispose();
                oCmdFileInsert.Dispose();

                oConn.Close();
                oConn.Dispose();
                myds.Dispose();
                admin.Dispose();
                build.Dispose();
            }
            catch (SqlException sqlExc)
            {
                string caption = "Error Detected in NewBase";
                MessageBoxButtons btn = MessageBoxButtons.OK;
                DialogResult dlg = MessageBox.Show(sqlExc.ToString(), caption, btn);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Counts the non-null values of column FieldName in Headers, restricted by Limit when it
        /// is non-empty. COUNT returns an int, which the (int) cast unboxes before it is widened to
        /// long. SQL errors are written through cgs.LogSave and give 0, and the finally block
        /// closes the connection.
        /// </summary>
        public long GetCountZap(string TabName, string FieldName, string Limit)
        {
            long cc = 0;
            ConnStr = "Integrated Security=true;Asynchronous Processing=true;Data Source="
                  + Serv_Name + ";Database = " + Base_Name +
                 ";Connection Timeout=1000";
            if (ConnStr.Length == 0) return 0;
            SqlConnection oConn = new SqlConnection(ConnStr);
            if (oConn == null) return 0;
            oConn.Open();
            string sSQL;
            sSQL = String.Format("SELECT COUNT({0}) FROM Headers", FieldName);
            if (Limit.Length > 0)
            {
                string str = " WHERE " + Limit;
                sSQL += str;
            }
            try
            {
                SqlCommand oCmd = new SqlCommand(sSQL, oConn);
                cc = (int)oCmd.ExecuteScalar();
                oCmd.Cancel();
                oCmd.Dispose();
                return cc;

            }
            catch (SqlException sqlExc)
            {
                string err = "Base::GetNtrasInOneBin :" + sqlExc.ToString(); 
                cgs.LogSave(err);
                return 0;
            }
            finally
            {
                oConn.Close();
            }

        }
    }

}
