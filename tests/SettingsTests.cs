/*
 * Drives the Settings2 dialog as the program does. Extra controls can be added before LoadParam
 * and Init2 run. The dialog is shown modally, and a button is clicked from its Shown event; the
 * results are read from its fields and controls. The round-trip test deletes the per-user .cfg
 * file before and after, so defaults are loaded first and the saved values second. Other tests
 * cover Init3 with a picked point, clearing the file list, languages from Help subfolders and the
 * error dialog.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ViewSpectr3;
using Xunit;

namespace Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Find searches nested controls too. The [0] throws if no control has that name.
        /// </summary>
        static Control C(Form f, string name) { return f.Controls.Find(name, true)[0]; }

        // shows the dialog as the program does and presses one of its buttons
        static DialogResult ShowAndPress(Form f, string button)
        {
            // The click runs inside the modal loop, so ShowDialog returns whatever result the
            // button sets.
            f.Shown += delegate { ((Button)C(f, button)).PerformClick(); };
            return f.ShowDialog();
        }

        // controls a form of the program could hold, put first in the dialog
        static Settings2 Start(params Control[] added)
        {
            Settings2 s = new Settings2();
            // Controls are added before LoadParam and Init2 so that both see them.
            foreach (Control c in added) { s.Controls.Add(c); s.Controls.SetChildIndex(c, 0); }
            s.LoadParam();
            Hashtable hs = s.hs;
            s.Init2(ref hs);
            return s;
        }

        [Fact]
        public void DefaultsThenSavedValuesComeBack()
        {
            // The config lives in the user's application data folder, named after the executable
            // with a .cfg extension. Deleting it makes the dialog start from its defaults.
            string cfg = Application.UserAppDataPath + "\\" + Path.GetFileNameWithoutExtension(Application.ExecutablePath) + ".cfg";
            File.Delete(cfg);

            DataGridView grid = new DataGridView();
            grid.Name = "g_Test";
            grid.ColumnCount = 2;
            RadioButton radio = new RadioButton();
            radio.Name = "r_Test";
            radio.Checked = true;
            Settings2 s = Start(grid, radio);
            Assert.Equal("-15", C(s, "c_View_Gain").Text);
            s.list_Files.Add("/tmp/my data/a.sgy");
            ((ListBox)C(s, "listBoxFiles")).DataSource = s.list_Files;
            Assert.Equal("Spectrums", C(s, "c_SpecFolder").Text);
            Assert.True(((CheckBox)C(s, "c_ViewSpectr")).Checked);
            C(s, "c_View_Gain").Text = "-21";
            C(s, "c_View_Begin").Text = "5";
            ((CheckBox)C(s, "c_DrawGrid")).Checked = true;
            ((ComboBox)C(s, "c_interf")).SelectedIndex = 1;
            Assert.Equal(DialogResult.OK, ShowAndPress(s, "but_Param_OK"));
            Assert.Equal("ru-RU", s.c_lang);
            // Plain OK is expected to leave r_Run at -1, while but_Count_Spec sets it to 1.
            Assert.Equal(-1, s.r_Run);
            Assert.True(File.Exists(cfg));

            RadioButton radio2 = new RadioButton();
            radio2.Name = "r_Test";
            Settings2 s2 = Start(radio2);
            Assert.Equal("-21", C(s2, "c_View_Gain").Text);
            // radio2 starts unchecked, so its checked state can only come from the saved config.
            Assert.True(radio2.Checked);
            Assert.Equal(new object[] { "/tmp/my data/a.sgy" }, new ArrayList(((ListBox)C(s2, "listBoxFiles")).Items).ToArray());
            Assert.Equal("5", C(s2, "c_View_Begin").Text);
            Assert.True(((CheckBox)C(s2, "c_DrawGrid")).Checked);
            Assert.Equal(1, ((ComboBox)C(s2, "c_interf")).SelectedIndex);
            Assert.Equal("ru-RU", s2.c_lang);
            Assert.Equal(DialogResult.Cancel, ShowAndPress(s2, "but_param_Cancel"));

            Settings2 s3 = Start();
            // This button also closes the dialog with OK. r_Run is what tells it apart from the
            // plain OK button.
            Assert.Equal(DialogResult.OK, ShowAndPress(s3, "but_Count_Spec"));
            Assert.Equal(1, s3.r_Run);
            File.Delete(cfg);
        }

        [Fact]
        public void PickedPointAndColourFillTheForm()
        {
            Settings2 s = new Settings2();
            TracePointXY tp = new TracePointXY();
            tp.TraceNum = 120;
            tp.Time = 840;
            tp.Discret = 2;
            Hashtable h = new Hashtable();
            h["c_Color_R"] = "0";
            h["c_Color_int"] = Color.Blue.ToArgb().ToString();
            // The colour argument overrides the table. Red gives "255" for R and -65536 for the
            // ARGB integer (0xFFFF0000). The picked values are written back into h, which is
            // passed by reference.
            s.Init3(ref h, tp, Color.Red);
            Assert.Equal("120", C(s, "c_CDP").Text);
            Assert.Equal("840", C(s, "c_Time").Text);
            Assert.Equal("2", C(s, "c_Diskret").Text);
            Assert.Equal("255", C(s, "c_Color_R").Text);
            Assert.Equal("-65536", C(s, "c_Color_int").Text);
            Assert.Equal(Color.Red.ToArgb(), s.color0.ToArgb());
            Assert.Equal("120", h["c_CDP"]);
        }

        [Fact]
        public void FileListClears()
        {
            Settings2 s = Start();
            s.list_Files.Add("a.sgy");
            ((ListBox)C(s, "listBoxFiles")).DataSource = s.list_Files;
            // Close is needed, or ShowDialog would never return.
            s.Shown += delegate { ((TabControl)C(s, "tab_Cont")).SelectedIndex = 1; ((Button)C(s, "but_Clear")).PerformClick(); s.Close(); };
            s.ShowDialog();
            Assert.Empty(s.list_Files);
            Assert.Empty(((ListBox)C(s, "listBoxFiles")).Items);
        }

        [Fact]
        public void LanguagesAreTheHelpSubfolders()
        {
            string help = Path.GetDirectoryName(Application.ExecutablePath) + "\\Help";
            Directory.CreateDirectory(help + "\\ru-RU");
            Directory.CreateDirectory(help + "\\de-DE");
            try
            {
                Settings2 s = Start();
                // Both made-up Help subfolders are expected as the language list, in this order.
                // The finally block removes the Help folder even when the assertion fails.
                Assert.Equal(new object[] { "de-DE", "ru-RU" }, new ArrayList(((ComboBox)C(s, "c_interf")).Items).ToArray());
            }
            finally { Directory.Delete(help, true); }
        }

        [Fact]
        public void ErrorDialogShowsTheMessageAndCancelLeavesTheSettingsUsable()
        {
            string text = null;
            // A Windows Forms Timer ticks on the UI thread, so it keeps firing while a modal form
            // runs. It checks every 200 ms for a form named Err_Send and cancels it once found.
            Timer t = new Timer();
            t.Interval = 200;
            t.Tick += delegate
            {
                Form f = Application.OpenForms["Err_Send"];
                if (f == null) return;
                t.Stop();
                text = C(f, "txt_Box").Text;
                ((Button)C(f, "but_Cancel")).PerformClick();
            };
            bool enabled = false;
            Settings2 s = Start();
            s.Shown += delegate
            {
                t.Start();
                new Err_Send("bad header in line 7");
                // The Enabled value is read only after the Err_Send constructor returns. The
                // settings dialog is expected to be usable again by then.
                enabled = s.Enabled;
                s.DialogResult = DialogResult.Cancel;
            };
            s.ShowDialog();
            // The text is expected to start with the message, a blank line, then the machine name.
            Assert.StartsWith("bad header in line 7\n\n" + Environment.MachineName + "\n", text);
            Assert.True(enabled);
        }
    }
}
