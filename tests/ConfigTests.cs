/*
 * Tests of the LanveRa configuration classes and of SliceView, run through xUnit. MyConfid is
 * checked for default values, sections, multi-line values, file round trips and log appends.
 * Param_Form is checked by saving named controls of one form and loading them into a second,
 * differently set form. SliceView is checked through the size of the bitmap it draws and where
 * dark pixels fall. Configuration files are written beside the executable or in a temp folder, and
 * the tests delete them again.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using LanveRa;
using Xunit;

namespace Tests
{
    public class ConfigTests
    {
        static string ExeDir() { return Path.GetDirectoryName(Application.ExecutablePath); }

        [Fact]
        public void ConfigDefaultsSavedAndReadBack()
        {
            MyConfid c = new MyConfid();
            string cfg = c.ConfigPathName;
            // The file is deleted so that GetConf finds none, writes the defaults and returns
            // true.
            File.Delete(cfg);
            Assert.True(c.GetConf());
            Assert.Equal(1300, c.param_net.Port_Init);
            Assert.Equal("Proj1", c.param_net.m_ProjectName);
            Assert.True(File.Exists(cfg));

            c.param_net.Port_Init = 1450;
            c.param_net.m_NoNetwork = true;
            c.SetConf();
            MyConfid c2 = new MyConfid();
            c2.GetConf();
            Assert.Equal(1450, c2.param_net.Port_Init);
            Assert.True(c2.param_net.m_NoNetwork);
            File.Delete(cfg);
        }

        [Fact]
        public void SectionsAndValuesOfAFile()
        {
            string dir = SegyHelper.TempDir();
            string fn = Path.Combine(dir, "a.cfg");
            // Expected parse: "second line" has no name and is joined to the previous value with a
            // newline, "[Font: Arial]" is read as a value named "[Font:" rather than a section,
            // and only Main, View and Text are sections.
            File.WriteAllLines(fn, new string[] { "[Main]", "Port_Init 1300", "Pair 5 7", "[View]",
                "Vertic_Txt first", "second line", "[Font: Arial]", "Last x", "[Text]", "Vertic_Txt alpha", "beta" });
            MyConfid c = new MyConfid();
            Assert.True(c.getFromFile(fn));
            Assert.Equal(new object[] { "Main", "View", "Text" }, c.GetSections().ToArray());
            Assert.Single(c.GetOneSection("Text"));
            ArrayList view = c.GetOneSection("View");
            Assert.Equal(3, view.Count);
            Assert.Equal("first\nsecond line", ((MyConfidStruct)view[0]).val);
            Assert.Equal("[Font:", ((MyConfidStruct)view[1]).name);
            int v = 1;
            // For "Pair 5 7" the test expects the last number, 7.
            c.GetOneConfValue("Pair", ref v);
            Assert.Equal(7, v);
            c.GetOneConfValue("Port_Init", ref v);
            Assert.Equal(7, v);
            Assert.False(c.getFromFile(Path.Combine(dir, "none.cfg")));

            // The file is read again before writing, so that fn2 is compared with a fresh parse of
            // fn.
            Assert.True(c.getFromFile(fn));
            Assert.True(c.writeToFile(fn + "2"));
            MyConfid back = new MyConfid();
            back.getFromFile(fn + "2");
            Assert.Equal(c.arrConfigValues.ToArray(), back.arrConfigValues.ToArray());

            c.WorkDir = dir;
            c.LogSave("one");
            c.LogSave("two");
            Assert.Equal(new string[] { "one", "two" }, File.ReadAllLines(Path.Combine(dir, c.LogName)));
            MyConfid lost = new MyConfid();
            lost.WorkDir = Path.Combine(dir, "none");
            // Run on a background thread with a 10 s Join, so a LogSave that never returns fails
            // the test instead of blocking the run.
            Thread lt = new Thread(() => lost.LogSave("three"));
            lt.IsBackground = true;
            lt.Start();
            Assert.True(lt.Join(10000));   // a folder that does not exist loses the line, and LogSave returns
        }

        [Fact]
        public void FormValuesComeBackAfterSave()
        {
            string cfg = ExeDir() + "\\" + Path.GetFileNameWithoutExtension(Application.ExecutablePath) + "_cfg.txt";
            File.Delete(cfg);
            TextBox t;
            CheckBox cb;
            TrackBar tb;
            // A Maximum of 100 lets the value 40 be set before saving.
            Form f = ParamForm(100, out t, out cb, out tb);
            Param_Form pf = new Param_Form();
            MessageBoxes mb = new MessageBoxes();
            pf.LoadParam(f.Controls);
            t.Text = "line 12 west";
            cb.Checked = true;
            tb.Value = 40;
            ((ListBox)f.Controls["c_Files"]).Items.AddRange(new object[] { "/data/line 12.sgy", "b.sgy" });
            ((DataGridView)f.Controls["c_Grid"]).Rows.Add("1", "north");
            pf.SaveParam();

            TextBox t2;
            CheckBox cb2;
            TrackBar tb2;
            // The second form starts with Maximum 10, so finding Value 40 afterwards shows the
            // saved Maximum is restored before the value.
            Form f2 = ParamForm(10, out t2, out cb2, out tb2);
            new Param_Form().LoadParam(f2.Controls);
            mb.Dispose();
            Assert.Empty(mb.Texts);
            Assert.Equal(new object[] { "/data/line 12.sgy", "b.sgy" }, new ArrayList(((ListBox)f2.Controls["c_Files"]).Items).ToArray());
            DataGridView g2 = (DataGridView)f2.Controls["c_Grid"];
            Assert.Equal(2, g2.Rows.Count);   // the saved row and the new-entry row
            Assert.Equal("north", g2.Rows[0].Cells[1].Value);
            Assert.Equal("line 12 west", t2.Text);
            Assert.True(cb2.Checked);
            Assert.Equal(100, tb2.Maximum);
            Assert.Equal(40, tb2.Value);
            File.Delete(cfg);
        }

        /// <summary>
        /// The trackbar sits inside a panel, so saving and loading must descend into child
        /// controls. The empty combobox checks that an empty control gives no error.
        /// </summary>
        static Form ParamForm(int max, out TextBox t, out CheckBox cb, out TrackBar tb)
        {
            Form f = new Form();
            t = new TextBox { Name = "c_Title" };
            cb = new CheckBox { Name = "c_Norm" };
            tb = new TrackBar { Name = "c_Gain", Minimum = 0, Maximum = max };
            Panel p = new Panel { Name = "panel1" };
            p.Controls.Add(tb);
            DataGridView g = new DataGridView { Name = "c_Grid", ColumnCount = 2 };
            f.Controls.AddRange(new Control[] { new ComboBox { Name = "c_Empty" }, t, cb, new ListBox { Name = "c_Files" }, g, p });
            return f;
        }

        [Fact]
        public void SliceBitmapHasPictureTitleAndLabels()
        {
            // A 20×10 red picture is drawn into a 300×200 area, so its middle pixel, at (150, 100)
            // past the margins, must stay red.
            Bitmap inBm = new Bitmap(20, 10);
            using (Graphics g = Graphics.FromImage(inBm)) g.Clear(Color.Red);
            SliceView sv = new SliceView();
            sv.In_bm = inBm;
            sv.X_len = 300;
            sv.Y_len = 200;
            sv.Title = "Amplitude slice";
            for (int i = 0; i < 10; i++) { sv.Xlabel.Add((100 + i).ToString()); sv.Ylabel.Add((i * 4).ToString()); }
            Bitmap bm = sv.GetBitmapSlice();
            Assert.Equal(300 + 2 * sv.PoleHor, bm.Width);
            Assert.Equal(200 + 2 * sv.PoleVer2 + sv.PoleVer1, bm.Height);
            Assert.Equal(Color.Red.ToArgb(), bm.GetPixel(sv.PoleHor + 150, sv.PoleVer1 + 100).ToArgb());
            Assert.True(Dark(bm, 0, 0, bm.Width, 25));                                    // title
            Assert.True(Dark(bm, 0, sv.PoleVer1 + 20, sv.PoleHor - 1, sv.PoleVer1 + 200)); // Y labels and ticks
            Assert.True(Dark(bm, sv.PoleHor, sv.PoleVer1 + 201, sv.PoleHor + 300, bm.Height)); // X labels below
        }

        /// <summary>
        /// Returns true when any pixel in [x1,x2)×[y1,y2) has brightness below 0.3. Pure red has
        /// brightness (1+0)/2 = 0.5, so the picture itself is not counted.
        /// </summary>
        static bool Dark(Bitmap b, int x1, int y1, int x2, int y2)
        {
            for (int x = x1; x < x2; x++)
                for (int y = y1; y < y2; y++)
                    if (b.GetPixel(x, y).GetBrightness() < 0.3) return true;
            return false;
        }
    }
}
