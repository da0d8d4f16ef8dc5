using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using LanveRa;
using Xunit;

namespace Tests
{
    // The trace-header database on the SQL Server stand-in (stubs/SqlServer), kept under a temporary data folder.
    public class DbTests
    {
        public const string Server = "(local)\\SQLEXPRESS";
        static string[] used = { "Xbin", "Ybin", "Distance", "SouseX", "SouseY", "ReceivX", "ReceivY", "PPline", "PPnum", "PVline", "PVnum" };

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
                Trass t = SegyHelper.MakeTrace(i + 4 * f, 20, 2000);
                t.Header["Xbin"] = (short)(10 + i);
                t.Header["Ybin"] = (short)(20 + f);
                t.Header["Distance"] = 100 * (i + 1);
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
            string fn = Path.Combine(dir, "s" + f + ".sgy");
            sf.SaveTraces(fn);
            return fn;
        }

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
            MyConfidStruct no = new MyConfidStruct();
            no.sect = "BaseFields";
            no.name = "CDP";
            no.val = "int 4 False";
            c.arrConfigValues.Add(no);
            ParamView p = new ParamView();
            p.m_Base_wd1 = "Xbin";
            p.m_Base_wd2 = "Ybin";
            p.m_WdX = "SouseX";
            p.m_WdY = "SouseY";
            p.m_Limit = "";
            c.param = p;
            return c;
        }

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
            Assert.Equal(files, b.GetFileNamesFromBase().ToArray());
            Assert.Equal(2, b.GetFileID(files[1]));
            Assert.Equal(8, b.GetCountZap("Headers", "Xbin", ""));
            Assert.Equal(2, b.GetCountZap("Headers", "Xbin", "Xbin=12"));
            ArrayList rows = b.GetRowStruct();
            Assert.Equal(used.Length, rows.Count);
            Assert.Equal("Xbin", ((BaseFieldsStruct)rows[0]).name);
            Assert.True(b.AddOneFile(files[0]));
            Assert.Equal(8, b.GetCountZap("Headers", "Xbin", ""));
        }
    }
}
