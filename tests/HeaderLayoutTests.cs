/*
 * Drives the header layout dialog SegyStructDef and the Check_sgy form through their named
 * controls, mostly from Shown handlers. The first test checks three things: a non-numeric length
 * keeps the dialog open with one message, the file header viewer shows the selected fields, and
 * only the changed start byte is saved to ModifyList.cfg. That file is then read back, and
 * restoring defaults deletes it. The second test checks the message for a missing file and the
 * rows listed for a six-trace file.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using LanveRa;
using Xunit;

namespace Tests
{
    public class HeaderLayoutTests
    {
        /// <summary>
        /// The cast throws if the form has no control named dataGridView1.
        /// </summary>
        static DataGridView Grid(Form f) { return (DataGridView)f.Controls["dataGridView1"]; }

        /// <summary>
        /// Returns -1 when no row has the name, and the row indexers that use it then throw.
        /// </summary>
        static int Row(DataGridView g, string name)
        {
            for (int i = 0; i < g.Rows.Count; i++)
                if ((string)g.Rows[i].Cells[0].Value == name) return i;
            return -1;
        }

        [Fact]
        public void LayoutDialogSavesDefaultsAndShowsFileHeader()
        {
            string dir = SegyHelper.TempDir();
            string fn = SegyHelper.Write(dir, "h.sgy", 3, 4);
            ViewFileHeader shown = null;
            bool openAfterBadNumber = false;
            SegyStructDef sd = new SegyStructDef();
            sd.WorkDir = dir;
            sd.Checked_File = fn;
            sd.Shown += delegate
            {
                DataGridView g = Grid(sd);
                // Only the two selected rows are expected in the file header viewer.
                g.ClearSelection();
                g.Rows[Row(g, "TraceLength")].Selected = true;
                g.Rows[Row(g, "CDP")].Selected = true;
                ((Button)sd.Controls["but_ShowFileHeader"]).PerformClick();
                foreach (Form f in Application.OpenForms)
                    if (f is ViewFileHeader) shown = (ViewFileHeader)f;
                // Opt30's start byte is moved to 236, and this change alone is later written to
                // ModifyList.cfg.
                g.Rows[Row(g, "Opt30")].Cells[1].Value = "236";
                // Sorting reorders the rows, so CDP's row is looked up after the sort, not before.
                g.Sort(g.Columns[0], System.ComponentModel.ListSortDirection.Descending);   // a click on the name header
                DataGridViewCell len = g.Rows[Row(g, "CDP")].Cells[2];
                // With a non-numeric length, OK must leave the dialog visible and show one
                // message. A valid value then lets the second OK close it.
                len.Value = "four";
                ((Button)sd.Controls["but_OK"]).PerformClick();
                openAfterBadNumber = sd.Visible;
                len.Value = "4";
                ((Button)sd.Controls["but_OK"]).PerformClick();
            };
            MessageBoxes mb = new MessageBoxes();
            sd.Run2();
            mb.Dispose();
            Assert.True(openAfterBadNumber);
            Assert.Single(mb.Texts);

            DataGridView v = Grid(shown);
            // The viewer is expected to have five columns, with TraceLength showing 50 in columns
            // 1 and 4 and CDP showing 100 and 103.
            Assert.Equal(5, v.ColumnCount);
            string[] rows = new string[2];
            for (int i = 0; i < rows.Length; i++)
                rows[i] = v.Rows[i].Cells[0].Value + " " + v.Rows[i].Cells[1].Value + " " + v.Rows[i].Cells[4].Value;
            Assert.Contains("TraceLength 50 50", rows);
            Assert.Contains("CDP 100 103", rows);
            shown.Close();

            // Each saved line is name, start byte, size and type.
            Assert.Equal("Opt30 236 2 short", File.ReadAllText(Path.Combine(dir, "ModifyList.cfg")).Trim());
            SegyStructDef again = new SegyStructDef();
            again.WorkDir = dir;
            // RunNoShow loads the default layout plus the saved change, which is expected as the
            // last entry with StartByte 236.
            again.RunNoShow();
            OneSegyTraceStruct last = (OneSegyTraceStruct)again.arrSegyStruct[again.arrSegyStruct.Count - 1];
            Assert.Equal("Opt30", last.name);
            Assert.Equal(236, last.StartByte);

            again.Shown += delegate
            {
                ((Button)again.Controls["but_SetDefault"]).PerformClick();
                Assert.Equal("238", Grid(again).Rows[Row(Grid(again), "Opt30")].Cells[1].Value);
                again.Close();
            };
            again.Run2();
            Assert.False(File.Exists(Path.Combine(dir, "ModifyList.cfg")));
            Assert.Equal(typeof(SegyStruct).GetFields().Length, again.arrSegyStruct.Count);
        }

        [Fact]
        public void CheckFileListsChangingFields()
        {
            string dir = SegyHelper.TempDir();
            Check_sgy c = new Check_sgy();
            // A missing file fails the check and sets Mess to text containing "not exist".
            Assert.False(c.CheckFile(Path.Combine(dir, "none.sgy")));
            Assert.Contains("not exist", c.Mess);

            string fn = SegyHelper.Write(dir, "b.sgy", 1, 6);
            Assert.True(c.GetXYbinsNames(fn));
            DataGridView g = Grid(c);
            ArrayList rows = new ArrayList();
            // The placeholder new row is skipped, and four rows of cells 0 and 5 are expected.
            foreach (DataGridViewRow r in g.Rows)
                if (!r.IsNewRow) rows.Add(r.Cells[0].Value + " " + r.Cells[5].Value);
            Assert.Equal(4, rows.Count);
            Assert.Contains("1 6", rows.ToArray());
            Assert.Contains("10 12", rows.ToArray());
            Assert.Contains("20 21", rows.ToArray());
            Assert.Contains("100 105", rows.ToArray());
        }
    }
}
