/*
 * Builds small two-file surveys of SEG-Y traces, loads their headers into a database through Base,
 * and checks row counts, bin and line queries, export, deletion, server listing and the
 * new-database dialog. DataRoot must run first in each test: it makes a fresh data folder and
 * points the process-wide LANVERA_SQL_DATA variable at it. NewSurvey then writes two files with
 * Survey, gives Base the field layout from Fields, creates the database and adds both files.
 * Message boxes raised on the way are closed by MessageBoxes, and their titles are compared with
 * the expected ones. The assertions expect each trace's header Num to be one more than the index
 * passed to MakeTrace, so the survey holds Num 1 to 8.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using LanveRa;
using Xunit;

namespace Tests
{
    // The trace-header database on the SQL Server stand-in (stubs/SqlServer), kept under a temporary data folder.
    public class DbTests
    {
        /// <summary>
        /// The instance part matches the SQLEXPRESS folder that DataRoot creates, and the tests
        /// expect each database at root/SQLEXPRESS/&lt;name&gt;.sqlite.
        /// </summary>
        public const string Server = "(local)\\SQLEXPRESS";
        /// <summary>
        /// These are the eleven header fields that Fields marks as stored and that the dialog test
        /// ticks. GetRowStruct is expected to return exactly these, with Xbin first.
        /// </summary>
        static string[] used = { "Xbin", "Ybin", "Distance", "SouseX", "SouseY", "ReceivX", "ReceivY", "PPline", "PPnum", "PVline", "PVnum" };

        /// <summary>
        /// Because the environment variable is process-wide, every Base created after this call
        /// puts its database under the new folder.
        /// </summary>
        public static string DataRoot()
        {
            string root = SegyHelper.TempDir();
            Directory.CreateDirectory(Path.Combine(root, "SQLEXPRESS"));
            Environment.SetEnvironmentVariable("LANVERA_SQL_DATA", root);
            return root;
        }

        // file f: 4 traces, Xbin 10..13, Ybin 20 + f, midpoints 50 m apart, PVnum f + 1, PPnum 1..4
        public static string Survey(string dir, int f)
        {
            SegyFile sf = new SegyFile();
            sf.TrasList = new ArrayList();
            sf.format = 1;
            for (int i = 0; i < 4; i++)
            {
                // Passing i + 4 * f gives indices 0 to 3 in file 0 and 4 to 7 in file 1, so the
                // samples of every trace in the survey differ. The 20 and 2000 are passed through
                // unchanged.
                Trass t = SegyHelper.MakeTrace(i + 4 * f, 20, 2000);
                // Bin and P* fields are cast to short to match the "short 2" type that Fields
                // declares for them.
                t.Header["Xbin"] = (short)(10 + i);
                t.Header["Ybin"] = (short)(20 + f);
                // Offsets run from 100 to 400 in each file, which gives the minimum and maximum
                // checked by GetMaxMinOffset.
                t.Header["Distance"] = 100 * (i + 1);
                // X steps 50 per trace (1000, 1050, 1100, 1150) and Y steps 50 per file (2000,
                // 2050). This yields the 50 by 50 bin, the origin (1000, 2000) and the X range of
                // 1000 to 1150 that the later tests expect.
                t.Header["SouseX"] = 1000 + 50 * i;
                t.Header["ReceivX"] = 1000 + 50 * i;
                t.Header["SouseY"] = 2000 + 50 * f;
                t.Header["ReceivY"] = 2000 + 50 * f;
                t.Header["PVline"] = (short)1;
                t.Header["PVnum"] = (short)(f + 1);
                t.Header["PPline"] = (short)2;
                t.Header["PPnum"] = (short)(i + 1);
                sf.TrasList.Add(t);
            }
            // The files are named s0.sgy and s1.sgy. The s9.sgy used in the dialog test is never
            // written.
            string fn = Path.Combine(dir, "s" + f + ".sgy");
            sf.SaveTraces(fn);
            return fn;
        }

        /// <summary>
        /// Each name in used becomes a BaseFields entry of the form "type size True". Names
        /// containing "bin" or starting with P get "short 2" and the rest get "int 4": for example
        /// PVnum becomes "short 2 True" and SouseX becomes "int 4 True".
        /// </summary>
        static MyConfid Fields()
        {
            MyConfid c = new MyConfid();
            foreach (string n in used)
            {
                MyConfidStruct m = new MyConfidStruct();
                m.sect = "BaseFields";
                m.name = n;
                m.val = (n.Contains("bin") || n.StartsWith("P") ? "short 2" : "int 4") + " True";
                c.arrConfigValues.Add(m);
            }
            // CDP is listed with False, so it is not stored. GetRowStruct therefore returns
            // used.Length rows, not one more.
            MyConfidStruct no = new MyConfidStruct();
            no.sect = "BaseFields";
            no.name = "CDP";
            no.val = "int 4 False";
            c.arrConfigValues.Add(no);
            // Xbin and Ybin are the bin fields and SouseX and SouseY the coordinate fields, with
            // an empty limit.
            ParamView p = new ParamView();
            p.m_Base_wd1 = "Xbin";
            p.m_Base_wd2 = "Ybin";
            p.m_WdX = "SouseX";
            p.m_WdY = "SouseY";
            p.m_Limit = "";
            c.param = p;
            return c;
        }

        /// <summary>
        /// Both Base configs point at the same ParamView. Each step is asserted, so a failed create
        /// or load fails the calling test at this point.
        /// </summary>
        public static Base NewSurvey(string name, out string[] files)
        {
            string dir = SegyHelper.TempDir();
            files = new string[] { Survey(dir, 0), Survey(dir, 1) };
            Base b = new Base();
            b.cgs = Fields();
            b.param2 = b.cgs.param;
            b.Serv_Name = Server;
            Assert.True(b.NewBase(name));
            foreach (string f in files) Assert.True(b.AddOneFile(f));
            return b;
        }

        [Fact]
        public void NewBaseHoldsOneRowATrace()
        {
            DataRoot();
            string[] files;
            Base b = NewSurvey("Survey1", out files);
            // Files receive IDs in the order they were added, so the second file gets ID 2.
            Assert.Equal(files, b.GetFileNamesFromBase().ToArray());
            Assert.Equal(2, b.GetFileID(files[1]));
            // 4 traces × 2 files = 8 rows. Xbin=12 occurs once per file, which gives 2.
            Assert.Equal(8, b.GetCountZap("Headers", "Xbin", ""));
            Assert.Equal(2, b.GetCountZap("Headers", "Xbin", "Xbin=12"));
            ArrayList rows = b.GetRowStruct();
            Assert.Equal(used.Length, rows.Count);
            Assert.Equal("Xbin", ((BaseFieldsStruct)rows[0]).name);
            // Adding a file that is already loaded still reports success, but the row count stays
            // at 8.
            Assert.True(b.AddOneFile(files[0]));
            Assert.Equal(8, b.GetCountZap("Headers", "Xbin", ""));

            // A second NewBase with an existing name must fail and show exactly one box. Disposing
            // before reading Texts stops the timer from adding more.
            MessageBoxes mb = new MessageBoxes();
            Assert.False(b.NewBase("Survey1"));
            mb.Dispose();
            Assert.Equal(new object[] { "Error Detected in NewBase" }, mb.Texts.ToArray());
        }

        [Fact]
        public void QueriesReturnTheTracesOfTheFiles()
        {
            // The finally block disposes the timer even when an assertion inside Queries throws.
            // Only the one "Sql Command" box may appear during the whole run.
            MessageBoxes mb = new MessageBoxes();
            try { Queries(); } finally { mb.Dispose(); }
            Assert.Equal(new object[] { "Sql Command" }, mb.Texts.ToArray());
        }

        void Queries()
        {
            string root = DataRoot();
            string[] files;
            Base b = NewSurvey("Survey2", out files);
            // Distinct values come back in ascending order: four Xbins, and one Ybin per file.
            Assert.Equal(new object[] { 10, 11, 12, 13 }, b.GetXYBins("Xbin").ToArray());
            Assert.Equal(new object[] { 20, 21 }, b.GetLinesNum(false).ToArray());
            Assert.Equal(new object[] { 1, 2 }, b.GetFileIDS().ToArray());

            // Bin (11, 21) is file 1, i = 1, trace index 5. That gives Num 6, Distance 200 and the
            // samples of MakeTrace(5).
            ArrayList bin = b.GetOneBin(11, 21, 1, 1);
            Assert.Single(bin);
            Trass t = (Trass)bin[0];
            Assert.Equal(6, (int)t.Header["Num"]);
            Assert.Equal(200, (int)t.Header["Distance"]);
            Assert.Equal(SegyHelper.MakeTrace(5, 20, 2000).tr[7], t.tr[7]);
            // Xbin 12 holds one trace in each Ybin.
            Assert.Equal(2, b.GetNtrasInOneBin(12, 20) + b.GetNtrasInOneBin(12, 21));
            // A 3 by 3 window around (11, 20) covers Xbin 10 to 12 and Ybin 19 to 21. Only Ybin 20
            // and 21 exist, so 3 × 2 = 6 traces.
            Assert.Equal(6, b.GetOneBin(11, 20, 3, 3).Count);

            // This second Base opens the existing database by name, without NewBase, and shares
            // the first Base's configuration.
            Base lb = new Base();
            lb.cgs = b.cgs;
            lb.param2 = b.param2;
            lb.Serv_Name = Server;
            lb.Base_Name = b.Base_Name;
            lb.GetLines(0);
            Assert.Equal(2, lb.arrLinesCross.Count);
            Assert.Equal(4, lb.arrLinesIn.Count);
            LineStru line = (LineStru)lb.arrLinesCross[1];
            Assert.Equal(10, line.Num1);
            Assert.Equal(13, line.Num2);
            Assert.Equal(1000, line.poi1.X);
            Assert.Equal(1150, line.poi2.X);
            // An empty filter counts all 8 rows.
            Assert.Equal(8, b.GetArrFilePos(""));
            Assert.Equal(3, (int)b.GetNextTtrace(2).Header["Num"]);
            Assert.Equal(new object[] { 5, 6, 7 }, Nums(b.GetNextTrasBuf(5, 2, 1)));
            Assert.Equal(8, b.GetNextTrasBuf(5, 4, 3).Count);

            // Ybin 21 is file 1, whose traces are Num 5 to 8. PVnum=2 selects the same file
            // because PVnum is f + 1.
            ArrayList lineTraces = lb.GetOneLineTrass(21, false);
            Assert.Equal(new object[] { 5, 6, 7, 8 }, Nums(lineTraces));

            Assert.Equal(new object[] { 1, 2, 3, 4 }, b.GetPVPPnums("PPnum").ToArray());
            Assert.Equal(new object[] { 5, 6, 7, 8 }, Nums(lb.GetOnePV("PVnum=2")));

            // Ybin=20 is file 0, whose Distance runs from 100 to 400.
            int ma = 0, mi = 0;
            b.GetMaxMinOffset(ref ma, ref mi, "Ybin=20");
            Assert.Equal(100, mi);
            Assert.Equal(400, ma);
            long xa = 0, xi = 0, ya = 0, yi = 0;
            b.GetMaxMinCoord(ref xa, ref xi, ref ya, ref yi, "");
            Assert.Equal(1150, xa);
            Assert.Equal(2000, yi);

            // The one-bin step is 50 in both directions, because X changes by 50 per Xbin and Y by
            // 50 per Ybin. The origin is the smallest coordinate pair.
            int dx = 0, dy = 0, x0 = 0, y0 = 0;
            Assert.True(b.GetDeltaOneBin(ref dx, ref dy, ref x0, ref y0));
            Assert.Equal(50, dx);
            Assert.Equal(50, dy);
            Assert.Equal(1000, x0);
            Assert.Equal(2000, y0);

            // Xbin=13 occurs once in each file, so two rows get Brak=1.
            b.freeSqlCommand("UPDATE Headers SET Brak=1 WHERE Xbin=13");
            Assert.Equal(2, b.GetCountZap("Headers", "Brak", "Brak=1"));

            // the window around (1000, 2000) that holds 2 traces of each offset range; none above 10000
            Assert.Equal(new object[] { 100, 100, 50 }, b.GetOffsets(1000, 2000, new int[] { 150, 10000, 20000 }, 50, 2, "").ToArray());
            // Zero open descriptors on the database file shows the queries left no connection
            // holding it.
            Assert.Equal(0, OpenHandles(Path.Combine(root, "SQLEXPRESS", "Survey2.sqlite")));
        }

        /// <summary>
        /// readlink returns the number of bytes written, with no terminating zero, or -1 on
        /// failure.
        /// </summary>
        [DllImport("libc")]
        static extern int readlink(string path, byte[] buf, int size);

        // how many files that this process holds open are the given file
        static int OpenHandles(string file)
        {
            int n = 0;
            // A target longer than the buffer is cut short and so never matches.
            byte[] buf = new byte[4096];
            // Each entry in /proc/self/fd is a link to something this process has open. This ties
            // the helper to Linux.
            foreach (string fd in Directory.GetFiles("/proc/self/fd"))
            {
                int len = readlink(fd, buf, buf.Length);
                // Failed reads are skipped, and the comparison is exact, so the file must be given
                // as the same absolute path the link shows.
                if (len > 0 && Encoding.UTF8.GetString(buf, 0, len) == file) n++;
            }
            return n;
        }

        /// <summary>
        /// Boxing the Num values lets the result be compared directly with object[] literals.
        /// </summary>
        static object[] Nums(ArrayList traces)
        {
            ArrayList n = new ArrayList();
            foreach (Trass t in traces) n.Add((int)t.Header["Num"]);
            return n.ToArray();
        }

        [Fact]
        public void BinsRecountedFromCoordinates()
        {
            DataRoot();
            string[] files;
            Base b = NewSurvey("Survey3", out files);
            float DX = 0, DY = 0;
            int MinX = 0, MinY = 0;
            double alf = 0;
            // The traces lie along X, so a bin width of 50 and an angle of 0 are expected.
            Assert.True(b.GetBinsSizes(ref DX, ref DY, ref MinX, ref MinY, ref alf, 100));
            Assert.Equal(50.0, (double)DX, 1);
            Assert.Equal(0.0, alf, 3);

            // With origin (1000, 2000), step 50 and numbering from 1, X 1150 becomes (1150 - 1000)
            // / 50 + 1 = 4 and Y 2050 becomes 2. The bins are renumbered 1 to 4 and 1 to 2.
            GeomStruct g = new GeomStruct();
            g.bin_MinX = 1000;
            g.bin_MinY = 2000;
            g.bin_DX = 50;
            g.bin_DY = 50;
            g.bin_X1 = 1;
            g.bin_Y1 = 1;
            b.cgs.Gpar = g;
            b.RecountBins();
            Assert.Equal(new object[] { 1, 2, 3, 4 }, b.GetXYBins("Xbin").ToArray());
            Assert.Equal(new object[] { 1, 2 }, b.GetXYBins("Ybin").ToArray());
        }

        [Fact]
        public void ExportAddAndDelete()
        {
            string root = DataRoot();
            string[] files;
            Base b = NewSurvey("Survey4", out files);
            string outName = Path.Combine(SegyHelper.TempDir(), "out.sgy");
            b.FieldCrossNum = "Ybin";
            // The same export runs twice to one file. The result still holds only the two Xbin=12
            // traces (Num 3 and 7), so a repeat export does not append.
            b.BaseToFile(outName, "WHERE Xbin=12 ORDER BY Index0");
            b.BaseToFile(outName, "WHERE Xbin=12 ORDER BY Index0");   // the same export again
            SegyFile sf = new SegyFile();
            sf.OpenFile(outName, 0, false, 0);
            Assert.Equal(new object[] { 3, 7 }, Nums(sf.TrasList));
            Assert.Equal(SegyHelper.MakeTrace(6, 20, 2000).tr[4], ((Trass)sf.TrasList[1]).tr[4]);

            // The extra trace is added to file 2 with PVnum 9, which raises the row count to 9.
            Trass extra = SegyHelper.MakeTrace(20, 20, 2000);
            extra.Header["Format"] = (short)1;
            extra.Header["PVnum"] = (short)9;
            Assert.True(b.AddOneTrace(files[1], extra, 3600));
            Assert.Equal(9, b.GetCountZap("Headers", "PVnum", ""));
            Assert.Equal(1, b.GetCountZap("Headers", "PVnum", "PVnum=9"));
            MessageBoxes mb = new MessageBoxes();
            b.freeSqlCommand("DELETE FROM Headers WHERE Xbin=11 AND Ybin=20");   // a bin with no traces
            mb.Dispose();
            // After the delete, only the Ybin 21 trace of Xbin 11 (Num 6, Distance 200) is
            // returned.
            ArrayList fold = b.GetOneOffset(200, "Xbin", 11);
            Assert.Equal(new object[] { 6 }, Nums(fold));
            Assert.Equal(SegyHelper.MakeTrace(5, 20, 2000).tr[4], ((Trass)fold[0]).tr[4]);

            // Dropping file 1 removes its 4 rows: 9 − 4 = 5.
            b.DeleteFile(files[0]);
            Assert.Equal(new object[] { files[1] }, b.GetFileNamesFromBase().ToArray());
            Assert.Equal(5, b.GetCountZap("Headers", "PVnum", ""));

            // Deleting the database removes its file, and a second delete reports failure.
            Assert.True(b.DeleteBase());
            Assert.False(File.Exists(Path.Combine(root, "SQLEXPRESS", "Survey4.sqlite")));
            Assert.False(b.DeleteBase());
        }

        [Fact]
        public void ServersAndDatabasesAreListed()
        {
            DataRoot();
            string[] files;
            // A Survey5 database is created first so that the database lookups have something to
            // find.
            NewSurvey("Survey5", out files);
            Base b = new Base();
            b.GetListServ();
            Assert.Contains(Environment.MachineName + "\\SQLEXPRESS", b.list_Serv.ToArray());
            Analis a = new Analis();
            Assert.Contains(Environment.MachineName + "\\SQLEXPRESS", a.GetServers().ToArray());
            // The lookup is expected to fail both for an existing name that is not a survey
            // (master) and for a different instance.
            Assert.True(a.IsThisBaseInServer("Survey5", Server));
            Assert.False(a.IsThisBaseInServer("master", Server));
            Assert.False(a.IsThisBaseInServer("Survey5", "(local)\\OTHER"));
        }

        [Fact]
        public void NewBaseDialogBuildsTheDatabase()
        {
            DataRoot();
            string dir = SegyHelper.TempDir();
            string[] files = { Survey(dir, 0), Survey(dir, 1) };
            // The dialog writes BaseFields.cfg into this work folder.
            Param_Net pn = new Param_Net();
            pn.m_WorkDir = SegyHelper.TempDir();
            NewBase nb = new NewBase();
            nb.cgs = new MyConfid();
            nb.Init(pn);
            // list_Files is private, so reflection is used to seed it with both survey files and
            // the unwritten s9.sgy.
            ArrayList list = (ArrayList)typeof(NewBase).GetField("list_Files", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(nb);
            list.AddRange(files);
            list.Add(Path.Combine(dir, "s9.sgy"));
            ArrayList shown = null;
            // The handler drives the dialog once it is visible. ShowDialog blocks until OK closes
            // it.
            nb.Shown += delegate
            {
                ListBox lb = (ListBox)nb.Controls["listBoxFiles"];   // the last file of the list deleted from its menu
                lb.DataSource = list;
                lb.SelectedIndex = 2;
                ContextMenuStrip menu = (ContextMenuStrip)typeof(NewBase).GetField("MenuNewBase", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(nb);
                menu.Items[0].PerformClick();
                // This snapshots the list after the delete, and it is expected to equal the two
                // real files.
                shown = new ArrayList(lb.Items);
                DataGridView g = (DataGridView)nb.Controls["dataGridView1"];
                // Column 4 holds the stored flag. Only the fields named in used are ticked.
                foreach (DataGridViewRow r in g.Rows)
                    if (Array.IndexOf(used, r.Cells[0].Value) >= 0) r.Cells[4].Value = "True";
                g.Rows.Add("Extra");   // a row with a name alone
                ((Button)nb.Controls["but_Server"]).PerformClick();
                nb.Controls["m_NewBaseName"].Text = "Survey6";
                ((Button)nb.Controls["buttonOK"]).PerformClick();
            };
            MessageBoxes mb = new MessageBoxes();
            nb.ShowDialog();
            mb.Dispose();
            // The only box expected is "Finish".
            Assert.Equal(new object[] { "Finish" }, mb.Texts.ToArray());
            Assert.Equal(files, (string[])shown.ToArray(typeof(string)));
            Assert.Equal(Server, nb.cgs.param.Serv_Name);
            // A backslash is concatenated here, so the name must match the written file exactly.
            // Where backslash is not a path separator, it becomes part of the file name.
            string[] cfg = File.ReadAllLines(pn.m_WorkDir + "\\BaseFields.cfg");
            // One line per SegyStruct field plus one. In Xbin's line, the third item is Xbin's
            // 1-based position among SegyStruct's fields.
            Assert.Equal(FieldNames().Length + 1, cfg.Length);
            Assert.Contains("Xbin short " + (Array.IndexOf(FieldNames(), "Xbin") + 1) + " 2 True", cfg);

            // A Base given only server and name reads the database the dialog built: 8 rows and
            // both files.
            Base b = new Base();
            b.Serv_Name = Server;
            b.Base_Name = "Survey6";
            Assert.Equal(8, b.GetCountZap("Headers", "PPnum", ""));
            Assert.Equal(files, b.GetFileNamesFromBase().ToArray());

            // A fresh dialog reads the saved layout back from the work folder and shows Xbin
            // ticked.
            NewBase again = new NewBase();
            again.cgs = new MyConfid();
            again.Init(pn);
            DataGridView g2 = (DataGridView)again.Controls["dataGridView1"];
            Assert.Equal("True", g2.Rows[Array.IndexOf(FieldNames(), "Xbin")].Cells[4].Value);

            // with no work folder the layout is kept beside the executable, and read back from there
            string exeCfg = Path.GetDirectoryName(Application.ExecutablePath) + "\\BaseFields.cfg";
            // Any earlier copy is removed so that the read-back below can come only from saveConf.
            File.Delete(exeCfg);
            NewBase noDir = new NewBase();
            noDir.cgs = new MyConfid();
            noDir.Init(new Param_Net());
            ((DataGridView)noDir.Controls["dataGridView1"]).Rows[0].Cells[4].Value = "True";
            noDir.saveConf();
            NewBase noDir2 = new NewBase();
            noDir2.cgs = new MyConfid();
            noDir2.Init(new Param_Net());
            // The file is removed before the assertion. The grid has already loaded the value, and
            // later runs start without the file.
            File.Delete(exeCfg);
            Assert.Equal("True", ((DataGridView)noDir2.Controls["dataGridView1"]).Rows[0].Cells[4].Value);
        }

        /// <summary>
        /// The field names come back in the order reflection returns them. The tests use this order
        /// as the row order of the dialog grid and the configuration file.
        /// </summary>
        static string[] FieldNames()
        {
            ArrayList n = new ArrayList();
            foreach (System.Reflection.FieldInfo f in typeof(SegyStruct).GetFields()) n.Add(f.Name);
            return (string[])n.ToArray(typeof(string));
        }
    }
}
