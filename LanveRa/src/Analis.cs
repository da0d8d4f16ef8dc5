/*
 * Reports which SQL Server instances a Base helper can see and whether a named user database
 * exists on one of them. GetServers and HaveWeSqlexpress both call base1.GetListServ to refresh
 * base1.list_Serv before reading it. IsThisBaseInServer writes base1.Serv_Name and base1.ConnStr,
 * so each call overwrites the connection settings left by the previous one. It opens a connection
 * to master, lists the databases and compares their names.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace LanveRa
{
    public partial class Analis : UserControl
    {
        /// <summary>
        /// GetServers assigns base1.list_Serv to this field, so it then refers to the same
        /// ArrayList object rather than a copy.
        /// </summary>
        ArrayList Servers_Names = new ArrayList();
        ArrayList Bases_Names = new ArrayList();

        Base base1 = new Base();

        public Analis()
        {
            InitializeComponent();
        }




        /// <summary>
        /// Returns null instead of an empty list when no servers are found.
        /// </summary>
        public ArrayList GetServers()
        {
            // The server list is refreshed on every call, so the null-or-list result reflects the
            // latest enumeration.
            base1.GetListServ();
            
            if (base1.list_Serv.Count != 0)
            {
                Servers_Names = base1.list_Serv;
                return Servers_Names;
            }
            else
                return null;
        }
        /// <summary>
        /// Detection is a case-insensitive substring match on each server name.
        /// </summary>
        public Boolean HaveWeSqlexpress()
        {
            base1.GetListServ();
            // The first match returns at once; a name like "PC\SQLExpress" lowercases to contain
            // "sqlexpress" and gives true.
            for (int i = 0; i < base1.list_Serv.Count; i++)
            {
                string sq = ((string)base1.list_Serv[i]).ToLower();
                if (sq.Contains("sqlexpress"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// System databases are skipped, so asking for one of them returns false. Any connection or
        /// query failure also returns false.
        /// </summary>
        public Boolean IsThisBaseInServer(string b_name, string serv)
        {
            base1.Serv_Name = serv;
            Boolean thisbase = false;
            SqlConnection myConnection = null;
            try
            {
                // The list is emptied so that entries from an earlier server do not stay in base1;
                // this method itself never fills it.
                base1.list_Bases.Clear();
                base1.Serv_Name = serv;
                // Windows authentication against master: serv = ".\SQLEXPRESS" gives Data
                // Source=.\SQLEXPRESS;Database = master.
                base1.ConnStr = "Integrated Security=true;" + "Asynchronous Processing=true;Data Source=" +
                base1.Serv_Name + ";Database = master";

                myConnection = new SqlConnection(base1.ConnStr);
                if (myConnection == null)
                    return false;
                myConnection.Open();
                // The schema table holds one row per database, and its name is in the
                // database_name column.
                DataTable table = myConnection.GetSchema("DataBases");
                string s;
                s = "";
                foreach (DataRow row in table.Rows)
                {
                    foreach (DataColumn col in table.Columns)
                    {
                        // Only the database_name column is compared; other columns are skipped.
                        if (col.ColumnName != "database_name")
                        {

                        }
                        else
                        {
                            s = row[col].ToString();
                            // Each continue moves to the next column of the same row, so a system
                            // database is simply not compared.
                            if (s == "master")
                                continue;
                            if (s == "model")
                                continue;

                            if (s == "msdb")
                                continue;
                            if (s == "tempdb")
                                continue;

                            // The comparison is exact and case-sensitive, so "Sales" does not
                            // match "sales".
                            if (s == b_name)
                            {
                                thisbase = true;
                                // break leaves only the column loop; the row loop continues.
                                break;
                            }
                        }
                    }
                }

                // The table and connection are disposed only on this success path.
                table.Clear();
                table.Dispose();
                myConnection.Close();
                myConnection.Dispose();
                return thisbase;
            }
            catch (Exception)
            {
                // Any failure, including Open on an unreachable server, ends here and reports
                // false.
                if (myConnection != null) myConnection.Close();
                return false;
            }
        }


    }
}
