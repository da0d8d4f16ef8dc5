/*
 * Lets the user view and change the byte layout of the trace-header fields, and keeps those
 * changes in ModifyList.cfg under WorkDir. The default layout comes from reflection over
 * SegyStruct's public fields, packed back to back as 4-byte ints or 2-byte shorts. The file holds
 * only the fields whose start, length or type differ from that default, one space-separated line
 * each. RunNoShow applies the file and fills arrSegyStruct without a window, while Run2 applies
 * it, fills the grid and shows the dialog modally. O.K. reads the grid back and rewrites the file,
 * and Set Default deletes the file and restores the declared layout.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace LanveRa
{
    /// <summary>
    /// Dialog that edits the trace-header layout. DefaultStruct holds one entry per field, with
    /// both the current values and the Def_ values taken from the SegyStruct declaration. Grid row
    /// i shows DefaultStruct entry i until a click on a column header sorts the grid, so O.K.
    /// finds each field's row by its name.
    /// </summary>
    public class SegyStructDef : Form
    {
        private DataGridView dataGridView1;
        private Button but_OK;
        private DataGridViewTextBoxColumn Sname;
        private DataGridViewTextBoxColumn SStart;
        private DataGridViewTextBoxColumn Slen;
        private DataGridViewTextBoxColumn Styp;
        private Button but_SetDefault;
        private Button but_ShowFileHeader;
        private IContainer components = null;
        /// <summary>
        /// Scratch entry that AddDefault, FillCustom and Modify fill before storing it into
        /// DefaultStruct.
        /// </summary>
        private OneSegyField OSF = new OneSegyField();
        private ArrayList DefaultStruct = new ArrayList();
        /// <summary>
        /// Staging list: on load it holds the parsed file lines until they are merged, and on save
        /// it holds the entries that differ from their defaults.
        /// </summary>
        private ArrayList ModifyList = new ArrayList();
        private MyConfid cgs = new MyConfid();
        /// <summary>
        /// Folder of ModifyList.cfg; if it is still empty, Run2 and RunNoShow set it to the
        /// executable's folder.
        /// </summary>
        public string WorkDir = "";
        /// <summary>
        /// The layout handed to callers and to the header viewer: name, StartByte, len and typ for
        /// each field, in DefaultStruct order.
        /// </summary>
        public ArrayList arrSegyStruct = new ArrayList();
        /// <summary>
        /// File opened by Show FileHeader; while it is empty that button does nothing.
        /// </summary>
        public string Checked_File = "";

        public SegyStructDef()
        {
            this.InitializeComponent();
            // Both lists start out holding the declared layout, and the saved file is applied only
            // later, by Run2 or RunNoShow.
            this.FillDefault();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only the Def_ values and the name are set on OSF here; FillDefault then calls
        /// FillCustom, which copies those defaults into the current values.
        /// </summary>
        private void AddDefault(string name, int StartByte, int len, string typ)
        {
            OneSegyTraceStruct oneSegyTraceStruct = new OneSegyTraceStruct();
            this.OSF.name = name;
            oneSegyTraceStruct.name = name;
            this.OSF.Def_StartByte = StartByte;
            oneSegyTraceStruct.StartByte = StartByte;
            this.OSF.Def_len = len;
            oneSegyTraceStruct.len = len;
            this.OSF.Def_typ = typ;
            oneSegyTraceStruct.typ = typ;
            this.DefaultStruct.Add(this.OSF);
            this.arrSegyStruct.Add(oneSegyTraceStruct);
        }

        /// <summary>
        /// Reads every grid row back into DefaultStruct and rebuilds arrSegyStruct. It then saves
        /// only the fields that differ from their defaults. Each field's row is found by its name,
        /// whatever order the grid is sorted in.
        /// </summary>
        private void but_OK_Click(object sender, EventArgs e)
        {
            this.arrSegyStruct.Clear();
            for (int index = 0; index < this.DefaultStruct.Count; ++index)
            {
                OneSegyField oneSegyField = (OneSegyField) this.DefaultStruct[index];
                OneSegyTraceStruct oneSegyTraceStruct = new OneSegyTraceStruct();
                // The row at the same index is the fallback, and a row whose name matches replaces
                // it, so with duplicate names the last matching row wins.
                DataGridViewRow row = this.dataGridView1.Rows[index];
                foreach (DataGridViewRow r in this.dataGridView1.Rows)
                    if ((string) r.Cells[0].Value == oneSegyField.name) row = r;
                string startText = (string) row.Cells[1].Value;
                string lenText = (string) row.Cells[2].Value;
                string typ = (string) row.Cells[3].Value;
                // Convert.ToInt32 gives 0 for a null cell and throws FormatException for
                // non-numeric text, which is shown and leaves the dialog open for a correction.
                int startByte, len;
                try
                {
                    startByte = Convert.ToInt32(startText);
                    len = Convert.ToInt32(lenText);
                }
                catch (FormatException)
                {
                    MessageBox.Show("Start byte and length of " + oneSegyField.name + " must be numbers");
                    return;
                }
                oneSegyField.len = len;
                oneSegyField.StartByte = startByte;
                oneSegyField.typ = typ;
                // Insert pushes the old entry to index + 1 and RemoveAt drops it, so the net
                // effect replaces entry index in place.
                this.DefaultStruct.Insert(index, oneSegyField);
                this.DefaultStruct.RemoveAt(index + 1);
                oneSegyTraceStruct.name = (string) row.Cells[0].Value;
                oneSegyTraceStruct.len = len;
                oneSegyTraceStruct.typ = typ;
                oneSegyTraceStruct.StartByte = startByte;
                this.arrSegyStruct.Add(oneSegyTraceStruct);
            }
            // The file is rewritten from the edited entries only after every row has parsed.
            this.GetModifyList();
            this.SaveModifyList();
            this.Hide();
        }

        private void but_SetDefault_Click(object sender, EventArgs e)
        {
            // Both lists are emptied first because FillDefault appends to them rather than
            // replacing their contents.
            this.DefaultStruct.Clear();
            this.arrSegyStruct.Clear();
            this.FillDefault();
            this.ModifyList.Clear();
            // With the file gone, a later RunNoShow or Run2 also yields the declared layout, even
            // without an O.K. click.
            File.Delete(this.WorkDir + "\\ModifyList.cfg");
            this.dataGridView1.Rows.Clear();
            // One array is reused for every row because Rows.Add copies its values into the new
            // row's cells.
            string[] values = new string[4];
            for (int index = 0; index < this.DefaultStruct.Count; ++index)
            {
                values[0] = ((OneSegyField) this.DefaultStruct[index]).name;
                values[1] = ((OneSegyField) this.DefaultStruct[index]).StartByte.ToString();
                values[2] = ((OneSegyField) this.DefaultStruct[index]).len.ToString();
                values[3] = ((OneSegyField) this.DefaultStruct[index]).typ;
                this.dataGridView1.Rows.Add(values);
            }
        }

        private void but_ShowFileHeader_Click(object sender, EventArgs e)
        {
            ViewFileHeader viewFileHeader = new ViewFileHeader();
            if (this.Checked_File.Length == 0)
                return;
            int index = 0;
            while (index < this.dataGridView1.Rows.Count)
            {
                if (this.dataGridView1.Rows[index].Selected)
                {
                    string str = this.dataGridView1.Rows[index].Cells[0].Value.ToString();
                    viewFileHeader.CheckFields.Add(str);
                }
                ++index;
            }
            if (viewFileHeader.CheckFields.Count == 0)
            {
                MessageBox.Show("Check fields to show");
            }
            else
            {
                // The viewer gets arrSegyStruct as of the last O.K., Set Default or RunNoShow, so
                // grid edits not yet confirmed with O.K. are not used.
                this.cgs.segystru = this.arrSegyStruct;
                viewFileHeader.cgs = this.cgs;
                viewFileHeader.Init(this.Checked_File, 0, 100);
            }
        }

        /// <summary>
        /// Merges the parsed file lines into DefaultStruct. Each loaded entry takes its Def_ values
        /// from the matching DefaultStruct entry, so only the current values come from the file.
        /// </summary>
        private void CorrectDefaultStruct()
        {
            OneSegyField oneSegyField = new OneSegyField();
            for (int index1 = 0; index1 < this.ModifyList.Count; ++index1)
            {
                oneSegyField = (OneSegyField) this.ModifyList[index1];
                for (int index2 = 0; index2 < this.DefaultStruct.Count; ++index2)
                {
                    // Names that match no field are ignored; if a name appears on two lines, the
                    // later line is applied last and wins.
                    if (((OneSegyField) this.DefaultStruct[index2]).name == oneSegyField.name)
                    {
                        oneSegyField.Def_len = ((OneSegyField) this.DefaultStruct[index2]).Def_len;
                        oneSegyField.Def_StartByte = ((OneSegyField) this.DefaultStruct[index2]).Def_StartByte;
                        oneSegyField.Def_typ = ((OneSegyField) this.DefaultStruct[index2]).Def_typ;
                        this.DefaultStruct.Insert(index2, oneSegyField);
                        this.DefaultStruct.RemoveAt(index2 + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Resets every entry's current start, length and type to its Def_ values.
        /// </summary>
        private void FillCustom()
        {
            for (int index = 0; index < this.DefaultStruct.Count; ++index)
            {
                this.OSF = (OneSegyField) this.DefaultStruct[index];
                this.OSF.len = this.OSF.Def_len;
                this.OSF.StartByte = this.OSF.Def_StartByte;
                this.OSF.typ = this.OSF.Def_typ;
                this.DefaultStruct.Insert(index, this.OSF);
                this.DefaultStruct.RemoveAt(index + 1);
            }
        }

        /// <summary>
        /// Offsets come from the declaration order of the public fields. For example, fields of
        /// types Int32, Int16 and Int32 get start bytes 0, 4 and 6, with lengths 4, 2 and 4.
        /// </summary>
        private void FillDefault()
        {
            int StartByte = 0;
            foreach (FieldInfo field in typeof (SegyStruct).GetFields())
            {
                // Any field type other than Int32 counts as a 2-byte short.
                if (field.FieldType.Name == "Int32")
                {
                    this.AddDefault(field.Name, StartByte, 4, "int");
                    StartByte += 4;
                }
                else
                {
                    this.AddDefault(field.Name, StartByte, 2, "short");
                    StartByte += 2;
                }
            }
            this.FillCustom();
        }

        /// <summary>
        /// Collects the entries that differ from their defaults. For example, a field with defaults
        /// 8, 4 and "int" that was edited to type "float" is added, while an unedited field is not.
        /// </summary>
        private void GetModifyList()
        {
            this.ModifyList.Clear();
            OneSegyField oneSegyField = new OneSegyField();
            for (int index = 0; index < this.DefaultStruct.Count; ++index)
            {
                oneSegyField = (OneSegyField) this.DefaultStruct[index];
                if (oneSegyField.len != oneSegyField.Def_len || oneSegyField.StartByte != oneSegyField.Def_StartByte || oneSegyField.typ != oneSegyField.Def_typ)
                    this.ModifyList.Add(oneSegyField);
            }
        }

        private void InitializeComponent()
        {
            this.dataGridView1 = new DataGridView();
            this.Sname = new DataGridViewTextBoxColumn();
            this.SStart = new DataGridViewTextBoxColumn();
            this.Slen = new DataGridViewTextBoxColumn();
            this.Styp = new DataGridViewTextBoxColumn();
            this.but_OK = new Button();
            this.but_SetDefault = new Button();
            this.but_ShowFileHeader = new Button();
            ((ISupportInitialize) this.dataGridView1).BeginInit();
            this.SuspendLayout();
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(this.Sname, this.SStart, this.Slen, this.Styp);
            this.dataGridView1.Location = new Point(12, 12);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.Size = new Size(571, 418);
            this.dataGridView1.TabIndex = 0;
            this.Sname.HeaderText = "name";
            this.Sname.Name = "Sname";
            this.Sname.ReadOnly = true;
            this.SStart.HeaderText = "Start byte";
            this.SStart.Name = "SStart";
            this.Slen.HeaderText = "length";
            this.Slen.Name = "Slen";
            this.Styp.HeaderText = "type";
            this.Styp.Name = "Styp";
            this.Styp.ToolTipText = "may be int, short, float";
            this.but_OK.BackColor = Color.FromArgb(192, 255, 192);
            this.but_OK.Location = new Point(90, 436);
            this.but_OK.Name = "but_OK";
            this.but_OK.Size = new Size(75, 23);
            this.but_OK.TabIndex = 1;
            this.but_OK.Text = "O.K.";
            this.but_OK.UseVisualStyleBackColor = false;
            this.but_OK.Click += new EventHandler(this.but_OK_Click);
            this.but_SetDefault.BackColor = Color.FromArgb(255, 255, 192);
            this.but_SetDefault.Location = new Point(214, 436);
            this.but_SetDefault.Name = "but_SetDefault";
            this.but_SetDefault.Size = new Size(75, 23);
            this.but_SetDefault.TabIndex = 2;
            this.but_SetDefault.Text = "Set Default";
            this.but_SetDefault.UseVisualStyleBackColor = false;
            this.but_SetDefault.Click += new EventHandler(this.but_SetDefault_Click);
            this.but_ShowFileHeader.BackColor = Color.FromArgb(192, 255, 255);
            this.but_ShowFileHeader.Location = new Point(345, 436);
            this.but_ShowFileHeader.Name = "but_ShowFileHeader";
            this.but_ShowFileHeader.Size = new Size(105, 23);
            this.but_ShowFileHeader.TabIndex = 3;
            this.but_ShowFileHeader.Text = "Show FileHeader";
            this.but_ShowFileHeader.UseVisualStyleBackColor = false;
            this.but_ShowFileHeader.Click += new EventHandler(this.but_ShowFileHeader_Click);
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(595, 471);
            this.Controls.Add(this.but_ShowFileHeader);
            this.Controls.Add(this.but_SetDefault);
            this.Controls.Add(this.but_OK);
            this.Controls.Add(this.dataGridView1);
            this.Name = "SegyStructDef";
            this.Text = "SegyStructDef";
            ((ISupportInitialize) this.dataGridView1).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Reads lines of the form "name start length type". These go through ModifyList into
        /// DefaultStruct, and the list is cleared again afterwards.
        /// </summary>
        private void LoadModifyList()
        {
            this.ModifyList.Clear();
            OneSegyField oneSegyField = new OneSegyField();
            string path = this.WorkDir + "\\ModifyList.cfg";
            if (!File.Exists(path))
                return;
            StreamReader streamReader = new StreamReader(path);
            string str;
            while ((str = streamReader.ReadLine()) != null)
            {
                string[] strArray = str.Split(' ');
                // Lines that do not split into exactly four parts on single spaces are skipped,
                // for example a type text that contains a space. In a line that is used, the
                // second and third parts must be integer text.
                if (strArray.Length == 4)
                {
                    oneSegyField.name = strArray[0];
                    oneSegyField.StartByte = Convert.ToInt32(strArray[1]);
                    oneSegyField.len = Convert.ToInt32(strArray[2]);
                    oneSegyField.typ = strArray[3];
                    this.ModifyList.Add(oneSegyField);
                }
            }
            streamReader.Close();
            this.CorrectDefaultStruct();
            this.ModifyList.Clear();
        }

        /// <summary>
        /// Sets the current values of the entry with this name and leaves its Def_ values as they
        /// are; an unknown name changes nothing.
        /// </summary>
        private void Modify(string name, int StartByte, int len, string typ)
        {
            OneSegyField oneSegyField1 = new OneSegyField();
            int index1 = -1;
            for (int index2 = 0; index2 < this.DefaultStruct.Count; ++index2)
            {
                if (((OneSegyField) this.DefaultStruct[index2]).name == name)
                {
                    index1 = index2;
                    oneSegyField1 = (OneSegyField) this.DefaultStruct[index2];
                    break;
                }
            }
            if (index1 < 0)
                return;
            this.OSF = oneSegyField1;
            this.OSF.name = name;
            this.OSF.StartByte = StartByte;
            this.OSF.len = len;
            this.OSF.typ = typ;
            this.DefaultStruct.Insert(index1, this.OSF);
            this.DefaultStruct.RemoveAt(index1 + 1);
        }

        /// <summary>
        /// The saved changes are merged into DefaultStruct before the grid is filled, so each grid
        /// row i shows entry i with the saved values.
        /// </summary>
        public void Run2()
        {
            if (this.WorkDir.Length == 0)
                this.WorkDir = Path.GetDirectoryName(Application.ExecutablePath);
            this.LoadModifyList();
            string[] values = new string[4];
            for (int index = 0; index < this.DefaultStruct.Count; ++index)
            {
                values[0] = ((OneSegyField) this.DefaultStruct[index]).name;
                values[1] = ((OneSegyField) this.DefaultStruct[index]).StartByte.ToString();
                values[2] = ((OneSegyField) this.DefaultStruct[index]).len.ToString();
                values[3] = ((OneSegyField) this.DefaultStruct[index]).typ;
                this.dataGridView1.Rows.Add(values);
            }
            this.ShowDialog();
        }

        /// <summary>
        /// Rebuilds arrSegyStruct from DefaultStruct after the saved changes are merged, without
        /// creating any grid rows or showing the form.
        /// </summary>
        public void RunNoShow()
        {
            this.arrSegyStruct.Clear();
            OneSegyTraceStruct oneSegyTraceStruct = new OneSegyTraceStruct();
            if (this.WorkDir.Length == 0)
                this.WorkDir = Path.GetDirectoryName(Application.ExecutablePath);
            this.LoadModifyList();
            for (int index = 0; index < this.DefaultStruct.Count; ++index)
            {
                oneSegyTraceStruct.name = ((OneSegyField) this.DefaultStruct[index]).name;
                oneSegyTraceStruct.len = ((OneSegyField) this.DefaultStruct[index]).len;
                oneSegyTraceStruct.StartByte = ((OneSegyField) this.DefaultStruct[index]).StartByte;
                oneSegyTraceStruct.typ = ((OneSegyField) this.DefaultStruct[index]).typ;
                this.arrSegyStruct.Add(oneSegyTraceStruct);
            }
        }

        private void SaveModifyList()
        {
            string path = this.WorkDir + "\\ModifyList.cfg";
            // The old file is deleted first, so when nothing differs from the defaults no file is
            // left behind.
            File.Delete(path);
            if (this.ModifyList.Count == 0)
                return;
            StreamWriter streamWriter = new StreamWriter(path);
            for (int index = 0; index < this.ModifyList.Count; ++index)
            {
                // Writes one "name start length type" line per entry, the same four-part form that
                // LoadModifyList splits.
                string str = string.Format("{0} {1} {2} {3}", ((OneSegyField) this.ModifyList[index]).name, ((OneSegyField) this.ModifyList[index]).StartByte.ToString(), ((OneSegyField) this.ModifyList[index]).len.ToString(), ((OneSegyField) this.ModifyList[index]).typ);
                streamWriter.WriteLine(str);
            }
            streamWriter.Close();
        }
    }
}
