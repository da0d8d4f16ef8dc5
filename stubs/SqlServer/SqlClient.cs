// Stand-in for Microsoft SQL Server and its client (System.Data.SqlClient), which cannot be had on
// this machine. It is compiled into LanveRa from source and takes the place of Mono's client: only
// the members that Base, Analis and NewBase call. Each database is one SQLite file (Debian's
// Mono.Data.Sqlite) in a folder per server instance under the data folder named by the
// environment variable LANVERA_SQL_DATA (by default "SqlData" beside the executable).
// "Data Source=<this machine or (local)>\<instance>": the instance is the subfolder; "Database =
// master" is the server itself. The T-SQL that the library sends is translated on the way.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Mono.Data.Sqlite;

namespace System.Data.SqlClient
{
    /// <summary>
    /// An error of the server, as SQL Server reports it.
    /// </summary>
    public sealed class SqlException : DbException
    {
        /// <summary>
        /// SqlException has no public constructor in SqlClient either. This stub builds it from a
        /// message alone, with no error number, server or state.
        /// </summary>
        internal SqlException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public sealed class SqlConnection : IDisposable
    {
        internal string Instance;
        internal string Database;
        internal SqliteConnection Lite;
        internal SqliteTransaction LiteTransaction;

        public SqlConnection(string connectionString)
        {
            string server = "";
            Database = "master";
            foreach (string part in connectionString.Split(';'))
            {
                string[] kv = part.Split('=');
                if (kv.Length != 2) continue;
                string key = kv[0].Trim().ToLower();
                if (key == "data source" || key == "server") server = kv[1].Trim();
                if (key == "database" || key == "initial catalog") Database = kv[1].Trim();
            }
            Instance = SqlServerData.InstanceDir(server);
        }

        public void Open()
        {
            if (Instance == null || !Directory.Exists(Instance))
                throw new SqlException("A network-related or instance-specific error occurred while establishing a connection to SQL Server. The server was not found or was not accessible.", null);
            if (IsMaster) return;
            string file = SqlServerData.DatabaseFile(Instance, Database);
            if (!File.Exists(file))
                throw new SqlException("Cannot open database \"" + Database + "\" requested by the login. The login failed.", null);
            Lite = new SqliteConnection("Data Source=" + file + ";Version=3;Pooling=False;Default Timeout=30");
            Lite.Open();
        }

        internal bool IsMaster
        {
            get { return Database.ToLower() == "master"; }
        }

        /// <summary>
        /// "DataBases": one row a database of the instance, in the column database_name.
        /// </summary>
        public DataTable GetSchema(string collectionName)
        {
            DataTable t = new DataTable(collectionName);
            t.Columns.Add("database_name", typeof(string));
            foreach (string s in new string[] { "master", "model", "msdb", "tempdb" })
                t.Rows.Add(s);
            string[] files = Directory.GetFiles(Instance, "*" + SqlServerData.Extension);
            Array.Sort(files);
            foreach (string f in files)
                t.Rows.Add(Path.GetFileNameWithoutExtension(f));
            return t;
        }

        public SqlTransaction BeginTransaction()
        {
            LiteTransaction = Lite.BeginTransaction();
            return new SqlTransaction(this);
        }

        /// <summary>
        /// The empty body means no pool is cleared. SqlClient's ClearPool empties the connection
        /// pool of this connection, while this stub opens every SQLite file with Pooling=False.
        /// </summary>
        public static void ClearPool(SqlConnection connection)
        {
        }

        public void Close()
        {
            if (Lite != null) Lite.Close();
            Lite = null;
        }

        public void Dispose()
        {
            Close();
        }
    }

    public sealed class SqlTransaction : IDisposable
    {
        SqlConnection conn;

        internal SqlTransaction(SqlConnection c)
        {
            conn = c;
        }

        public void Commit()
        {
            conn.LiteTransaction.Commit();
            conn.LiteTransaction = null;
        }

        public void Rollback()
        {
            conn.LiteTransaction.Rollback();
            conn.LiteTransaction = null;
        }

        /// <summary>
        /// The empty body leaves an uncommitted transaction open on the connection. SqlClient's
        /// Dispose rolls back a transaction that was neither committed nor rolled back.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public sealed class SqlParameter
    {
        public string ParameterName;
        public object Value;
        public string SourceColumn;
        public DataRowVersion SourceVersion = DataRowVersion.Current;
    }

    public sealed class SqlParameterCollection : IEnumerable
    {
        ArrayList list = new ArrayList();

        public SqlParameter AddWithValue(string parameterName, object value)
        {
            SqlParameter p = new SqlParameter();
            p.ParameterName = parameterName;
            p.Value = value;
            list.Add(p);
            return p;
        }

        internal void Add(SqlParameter p)
        {
            list.Add(p);
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    public sealed class SqlCommand : IDisposable
    {
        public string CommandText;
        public SqlConnection Connection;
        public SqlTransaction Transaction;
        public CommandType CommandType = CommandType.Text;
        public SqlParameterCollection Parameters = new SqlParameterCollection();
        SqliteCommand current;

        public SqlCommand()
        {
        }

        public SqlCommand(string cmdText, SqlConnection connection)
        {
            CommandText = cmdText;
            Connection = connection;
        }

        // CREATE/DROP DATABASE [name] on master
        static Regex database = new Regex(@"^\s*(CREATE|DROP)\s+DATABASE\s+(\[(?<n>(?:[^\]]|\]\])*)\]|(?<n>\w+))\s*;?\s*$", RegexOptions.IgnoreCase);

        /// <summary>
        /// The T-SQL of the library as SQLite understands it.
        /// </summary>
        internal static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"\bdbo\.", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\b(int|bigint)\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bFOREIGN\s+KEY\s+REFERENCES\b", "REFERENCES", RegexOptions.IgnoreCase);
            return sql;
        }

        SqliteCommand Prepare()
        {
            // SqlClient runs stored procedures. Here any StoredProcedure command throws, and on
            // master only CREATE or DROP DATABASE is accepted, although SQL Server's master holds
            // its own tables.
            if (CommandType == CommandType.StoredProcedure)
                throw new SqlException("Could not find stored procedure '" + CommandText + "'.", null);
            if (Connection == null || (Connection.Lite == null && !Connection.IsMaster))
                throw new InvalidOperationException("ExecuteReader: Connection property has not been initialized or is not open.");
            if (Connection.IsMaster)
                throw new SqlException("Invalid object name in database 'master'.", null);
            SqliteCommand c = new SqliteCommand(Translate(CommandText), Connection.Lite);
            if (Connection.LiteTransaction != null) c.Transaction = Connection.LiteTransaction;
            foreach (SqlParameter p in Parameters)
                c.Parameters.AddWithValue(p.ParameterName, p.Value ?? DBNull.Value);
            current = c;
            return c;
        }

        // CREATE DATABASE and DROP DATABASE make and remove the file of a database
        bool DatabaseCommand()
        {
            Match m = database.Match(CommandText ?? "");
            if (!m.Success) return false;
            string name = m.Groups["n"].Value.Replace("]]", "]");
            string file = SqlServerData.DatabaseFile(Connection.Instance, name);
            bool exists = File.Exists(file) || Array.IndexOf(new string[] { "master", "model", "msdb", "tempdb" }, name.ToLower()) >= 0;
            if (m.Groups[1].Value.ToUpper() == "CREATE")
            {
                if (exists) throw new SqlException("Database '" + name + "' already exists. Choose a different database name.", null);
                SqliteConnection.CreateFile(file);
            }
            else
            {
                if (!File.Exists(file)) throw new SqlException("Cannot drop the database '" + name + "', because it does not exist or you do not have permission.", null);
                File.Delete(file);
            }
            return true;
        }

        public int ExecuteNonQuery()
        {
            try
            {
                if (Connection != null && Connection.IsMaster && DatabaseCommand()) return -1;
                using (SqliteCommand c = Prepare()) return c.ExecuteNonQuery();   // done, so the connection can close
            }
            catch (SqliteException e)
            {
                throw new SqlException(e.Message, e);
            }
        }

        public SqlDataReader ExecuteReader()
        {
            try
            {
                return new SqlDataReader(Prepare().ExecuteReader());
            }
            catch (SqliteException e)
            {
                throw new SqlException(e.Message, e);
            }
        }

        /// <summary>
        /// COUNT comes back as int, as from SQL Server.
        /// </summary>
        public object ExecuteScalar()
        {
            try
            {
                object o;
                using (SqliteCommand c = Prepare()) o = c.ExecuteScalar();
                if (o is long && Regex.IsMatch(CommandText, @"^\s*SELECT\s+COUNT\s*\(", RegexOptions.IgnoreCase))
                    o = Convert.ToInt32(o);
                return o;
            }
            catch (SqliteException e)
            {
                throw new SqlException(e.Message, e);
            }
        }

        static IAsyncResult Done(Func<object> work)
        {
            TaskCompletionSource<object> t = new TaskCompletionSource<object>();
            try
            {
                t.SetResult(work());
            }
            catch (Exception e)
            {
                t.SetException(e);
            }
            return t.Task;
        }

        static object End(IAsyncResult r)
        {
            Task<object> t = (Task<object>)r;
            if (t.IsFaulted) throw t.Exception.InnerException;
            return t.Result;
        }

        public IAsyncResult BeginExecuteNonQuery()
        {
            // The work runs to completion before Begin returns, and it comes back as an already
            // finished Task. SqlClient's Begin methods return at once while the server works.
            return Done(() => ExecuteNonQuery());
        }

        public int EndExecuteNonQuery(IAsyncResult asyncResult)
        {
            return (int)End(asyncResult);
        }

        public IAsyncResult BeginExecuteReader()
        {
            return Done(() => ExecuteReader());
        }

        public SqlDataReader EndExecuteReader(IAsyncResult asyncResult)
        {
            return (SqlDataReader)End(asyncResult);
        }

        public void Cancel()
        {
            if (current != null) current.Cancel();
        }

        public void Dispose()
        {
            if (current != null) current.Dispose();
            current = null;
        }
    }

    public sealed class SqlDataReader : IDisposable
    {
        SqliteDataReader r;

        internal SqlDataReader(SqliteDataReader reader)
        {
            r = reader;
        }

        internal SqliteDataReader Inner
        {
            get { return r; }
        }

        public int FieldCount
        {
            get { return r.FieldCount; }
        }

        public bool Read()
        {
            return r.Read();
        }

        public string GetName(int i)
        {
            return r.GetName(i);
        }

        public int GetOrdinal(string name)
        {
            return r.GetOrdinal(name);
        }

        public object GetValue(int i)
        {
            return r.GetValue(i);
        }

        /// <summary>
        /// Convert accepts any convertible value, such as a long or a numeric string. SqlClient's
        /// GetInt32 throws InvalidCastException unless the column holds an int.
        /// </summary>
        public int GetInt32(int i)
        {
            return Convert.ToInt32(r.GetValue(i));
        }

        public long GetInt64(int i)
        {
            return Convert.ToInt64(r.GetValue(i));
        }

        public string GetString(int i)
        {
            return (string)r.GetValue(i);
        }

        public void Close()
        {
            r.Close();
        }

        public void Dispose()
        {
            r.Dispose();
        }
    }

    public sealed class SqlDataAdapter : IDisposable
    {
        public SqlCommand SelectCommand;
        public SqlCommand InsertCommand;
        public SqlCommand UpdateCommand;

        public SqlDataAdapter(string selectCommandText, SqlConnection selectConnection)
        {
            SelectCommand = new SqlCommand(selectCommandText, selectConnection);
        }

        /// <summary>
        /// Adds the rows of the select to the table, unchanged.
        /// </summary>
        public int Fill(DataSet dataSet, string srcTable)
        {
            DataTable t = dataSet.Tables[srcTable];
            if (t == null) t = dataSet.Tables.Add(srcTable);
            SqlDataReader rd = SelectCommand.ExecuteReader();
            SqliteDataReader r = rd.Inner;
            for (int i = 0; i < r.FieldCount; i++)
                if (!t.Columns.Contains(r.GetName(i))) t.Columns.Add(r.GetName(i), r.GetFieldType(i));
            int n = 0;
            while (r.Read())
            {
                DataRow row = t.NewRow();
                for (int i = 0; i < r.FieldCount; i++) row[r.GetName(i)] = r.GetValue(i);
                t.Rows.Add(row);
                n++;
            }
            rd.Close();
            SelectCommand.Dispose();
            t.AcceptChanges();
            return n;
        }

        /// <summary>
        /// Sends the added rows through InsertCommand and the changed ones through UpdateCommand,
        /// in one transaction.
        /// </summary>
        public int Update(DataSet dataSet, string srcTable)
        {
            SqlConnection conn = SelectCommand.Connection;
            bool own = conn.LiteTransaction == null;
            SqlTransaction tr = own ? conn.BeginTransaction() : null;
            int n = 0;
            try
            {
                foreach (DataRow row in dataSet.Tables[srcTable].Rows)
                {
                    SqlCommand c = null;
                    if (row.RowState == DataRowState.Added) c = InsertCommand;
                    if (row.RowState == DataRowState.Modified) c = UpdateCommand;
                    if (c == null) continue;
                    foreach (SqlParameter p in c.Parameters)
                        p.Value = row[p.SourceColumn, p.SourceVersion];
                    n += c.ExecuteNonQuery();
                }
                if (own) tr.Commit();
            }
            catch
            {
                if (own) tr.Rollback();
                throw;
            }
            dataSet.Tables[srcTable].AcceptChanges();
            return n;
        }

        public void Dispose()
        {
        }
    }

    public sealed class SqlCommandBuilder : IDisposable
    {
        SqlDataAdapter adapter;
        public string QuotePrefix = "[";
        public string QuoteSuffix = "]";

        public SqlCommandBuilder(SqlDataAdapter dataAdapter)
        {
            adapter = dataAdapter;
        }

        // the table of the adapter's select, its key and the columns that can be written
        // (the identity key and TimeStamp columns are set by the server)
        string Table(ArrayList columns, ref string key)
        {
            SqlConnection conn = adapter.SelectCommand.Connection;
            string table = Regex.Match(SqlCommand.Translate(adapter.SelectCommand.CommandText), @"\bFROM\s+\[?(\w+)\]?", RegexOptions.IgnoreCase).Groups[1].Value;
            SqliteCommand c = new SqliteCommand("SELECT name, type, pk FROM pragma_table_info(@t)", conn.Lite);
            c.Parameters.AddWithValue("@t", table);
            SqliteDataReader r = c.ExecuteReader();
            while (r.Read())
            {
                if (Convert.ToInt32(r.GetValue(2)) > 0) key = (string)r.GetValue(0);
                else if (((string)r.GetValue(1)).ToLower() != "timestamp") columns.Add(r.GetValue(0));
            }
            r.Close();
            c.Dispose();
            return table;
        }

        string Q(string name)
        {
            return QuotePrefix + name + QuoteSuffix;
        }

        SqlParameter Param(string name, string column, DataRowVersion version)
        {
            SqlParameter p = new SqlParameter();
            p.ParameterName = name;
            p.SourceColumn = column;
            p.SourceVersion = version;
            return p;
        }

        // INSERT, or UPDATE by the key, of the adapter's table: one parameter a column
        SqlCommand Build(bool update)
        {
            ArrayList cols = new ArrayList();
            string key = null;
            string table = Table(cols, ref key);
            SqlCommand c = new SqlCommand();
            c.Connection = adapter.SelectCommand.Connection;
            string names = "", values = "", set = "";
            for (int i = 0; i < cols.Count; i++)
            {
                string sep = i > 0 ? ", " : "";
                names += sep + Q((string)cols[i]);
                values += sep + "@p" + (i + 1);
                set += sep + Q((string)cols[i]) + " = @p" + (i + 1);
                c.Parameters.Add(Param("@p" + (i + 1), (string)cols[i], DataRowVersion.Current));
            }
            if (!update)
            {
                c.CommandText = "INSERT INTO " + Q(table) + " (" + names + ") VALUES (" + values + ")";
                return c;
            }
            c.Parameters.Add(Param("@key", key, DataRowVersion.Original));
            // SqlCommandBuilder in SqlClient by default compares every searchable original value
            // in the WHERE clause. Here only the key is compared, so a row changed meanwhile by
            // someone else is overwritten.
            c.CommandText = "UPDATE " + Q(table) + " SET " + set + " WHERE " + Q(key) + " = @key";
            return c;
        }

        public SqlCommand GetInsertCommand()
        {
            return Build(false);
        }

        public SqlCommand GetUpdateCommand()
        {
            return Build(true);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Where the stand-in keeps its instances and databases.
    /// </summary>
    static class SqlServerData
    {
        internal const string Extension = ".sqlite";

        internal static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("LANVERA_SQL_DATA");
                if (string.IsNullOrEmpty(root))
                    root = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "SqlData");
                return root;
            }
        }

        /// <summary>
        /// "(local)\SQLEXPRESS" gives the folder SQLEXPRESS; a server name without an instance
        /// is the default instance MSSQLSERVER; another machine's name gives none.
        /// </summary>
        internal static string InstanceDir(string server)
        {
            string[] p = server.Split('\\');
            string host = p[0].ToLower();
            if (host != "(local)" && host != "." && host != "localhost" && host != Environment.MachineName.ToLower())
                return null;
            return Path.Combine(Root, p.Length > 1 ? p[1] : "MSSQLSERVER");
        }

        internal static string DatabaseFile(string instance, string database)
        {
            return Path.Combine(instance, database + Extension);
        }
    }
}

namespace System.Data.Sql
{
    /// <summary>
    /// The SQL Server instances of this machine: one row an instance folder.
    /// </summary>
    public sealed class SqlDataSourceEnumerator
    {
        static SqlDataSourceEnumerator instance = new SqlDataSourceEnumerator();

        public static SqlDataSourceEnumerator Instance
        {
            get { return instance; }
        }

        public DataTable GetDataSources()
        {
            DataTable t = new DataTable();
            t.Columns.Add("ServerName", typeof(string));
            t.Columns.Add("InstanceName", typeof(string));
            string root = System.Data.SqlClient.SqlServerData.Root;
            if (!Directory.Exists(root)) return t;
            string[] dirs = Directory.GetDirectories(root);
            Array.Sort(dirs);
            foreach (string d in dirs)
            {
                string name = Path.GetFileName(d);
                t.Rows.Add(Environment.MachineName, name == "MSSQLSERVER" ? "" : name);
            }
            return t;
        }
    }
}
