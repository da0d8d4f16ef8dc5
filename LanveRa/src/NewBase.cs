/*
 * A dialog that builds a new base from a list of chosen files. The grid holds one row per field,
 * and its rows are kept in arrFields as space-joined lines. These lines are loaded from and saved
 * to BaseFields.cfg in the work folder, or built from the public fields of SegyStruct when no file
 * exists. Init must be called with the network parameters first, because the config path depends
 * on them. cgs is not assigned in this class, so the caller must set it before OK or Server is
 * used. OK stores the base and server names in cgs.param and runs a BackgroundWorker that hands
 * the field list to a Base object, adds each file in sorted order and reports progress by bytes
 * done.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

namespace LanveRa
{
    public partial class NewBase : Form
    {
        /// <summary>
        /// Shared configuration supplied by the caller; it carries the log, the ParamView read by
        /// the worker and the field list passed to Base.
        /// </summary>
        public MyConfid cgs;
        /// <summary>
        /// Set by Init; only m_WorkDir is read here, to find the folder of BaseFields.cfg.
        /// </summary>
        private Param_Net par_net = default(Param_Net);
        public NewBase()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The parameters are stored before anything else because loadConf builds its path from
        /// par_net.m_WorkDir.
        /// </summary>
        public void Init(Param_Net param_net)
        {
            par_net = param_net;
            if (GetConfig() == false)
                SetConf();
        }
        /// <summary>
        /// Fills arrFields from the config file, or from SegyStruct defaults if the file is
        /// missing, then adds one grid row per line, split on spaces so each part lands in the next
        /// column. Rows are appended, so calling it twice duplicates the grid contents. It returns
        /// true in every case.
        /// </summary>
        public bool GetConfig()
            {
                if (loadConf() == false)
                {
                    SetDefault();
                }
                char separ = ' ';
                foreach (string s in arrFields)
                {
                    string[] supstr = s.Split(separ);
                    dataGridView1.Rows.Add(supstr);
                }

                return true;
            }//GetConfig()
        /// <summary>
        /// Rebuilds arrFields from the grid, the inverse of GetConfig. Rows whose first cell is
        /// null are skipped, such as the blank new-row line an editable grid keeps at its end.
        /// </summary>
        public void SetConf()
        {
            arrFields.Clear();
            DataGridViewRow dgr;
            for (int i = 0 ; i<dataGridView1.Rows.Count;i++)
            {
                dgr = dataGridView1.Rows[i];
                if (dgr.Cells[0].Value == null)
                continue;

                string str = "";
                // Cells are joined with single spaces in column order, so names and values must
                // not contain spaces or the split in SetCgsArrConfig shifts every later column.
                // An empty cell is written as an empty part.
                for (int j = 0; j < dgr.Cells.Count; j++)
                {
                    str += Convert.ToString(dgr.Cells[j].Value);
                    if (j < dgr.Cells.Count - 1) str += " ";
                }//for
                arrFields.Add(str);
            }//for
        }//SetConf()
        /// <summary>
        /// Filled only by SetDefault.
        /// </summary>
        private string[] fields = null;
        /// <summary>
        /// Shared config lines; written by loadConf, SetDefault and SetConf, and read by GetConfig,
        /// saveConf and SetCgsArrConfig.
        /// </summary>
        public ArrayList arrFields = new ArrayList();
        /// <summary>
        /// Replaces cgs.arrConfigValues with one entry per arrFields line, all in section
        /// "BaseFields". It runs on the worker thread just before Base.NewBase.
        /// </summary>
        private void SetCgsArrConfig()
        {
            MyConfidStruct confidct;
                if (cgs.arrConfigValues.Count != 0) cgs.arrConfigValues.Clear();

                confidct = new MyConfidStruct();
                for (int i = 0; i < arrFields.Count; i++)
                {
                    string str = (string) arrFields[i];
                    string[] supstr = str.Split(' ');
                    confidct.name = supstr[0];
                    confidct.sect = "BaseFields";
                    // Each stored line holds the grid columns Name, Type, SegyWd, LenWd, Use in
                    // that order; the value kept here is Type, LenWd and Use, the order in which
                    // Base reads it. For example "Field1 int 3 4 False" becomes name "Field1" with
                    // value "int 4 False". A line with fewer than five space-separated parts
                    // throws here.
                    confidct.val = supstr[1] + " " + supstr[3] + " " + supstr[4];
                    cgs.arrConfigValues.Add(confidct);
                }
           }
        /// <summary>
        /// Cancel also writes the grid to the config file, so edits are kept even when no base is
        /// built.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            saveConf();
            base.Close();
        }

        /// <summary>
        /// Checks the inputs, copies the names into cgs.param, then starts the worker. The grid is
        /// saved before the checks, so it is stored even when a check fails.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            saveConf();
            if (m_NewBaseName.Text.Length == 0)
            {
                cgs.LogSave("empty New base Name");
                return;
            }
            if (list_Files.Count == 0)
            {
                cgs.LogSave("No files for processing");
                return;
            }
            if (saveConf() != true)
            {
                cgs.LogSave("NewBase: Can't save conf");
            }
            // Disabled for the run and enabled again in w_RunWorkerCompleted, so a second click
            // cannot start the busy worker.
            buttonOK.Enabled = false;
            // The value is read, edited and assigned back to cgs.param, which is the copy w_DoWork
            // reads.
            ParamView param = cgs.param;
            param.Base_Name = m_NewBaseName.Text;
            param.Serv_Name = c_Server.Text;
            cgs.param = param;

            // Removing each handler before adding it keeps one subscription per event after
            // repeated OK clicks; without the removals, each run would call the handlers once more
            // for every earlier run.
            backgroundWorker1.DoWork -= new DoWorkEventHandler(w_DoWork);
            this.backgroundWorker1.RunWorkerCompleted -= new System.ComponentModel.RunWorkerCompletedEventHandler(this.w_RunWorkerCompleted);
            this.backgroundWorker1.ProgressChanged -= new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            backgroundWorker1.DoWork += new DoWorkEventHandler(w_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.w_RunWorkerCompleted);
            this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            this.backgroundWorker1.WorkerReportsProgress = true;
            // The argument 0 is not read by w_DoWork.
            backgroundWorker1.RunWorkerAsync(0);
        }

        /// <summary>
        /// Builds one default line per public field of SegyStruct, in GetFields order. Int32 fields
        /// become "name int position 4 False" and all others "name short position 2 False", where
        /// position counts from 1. For example, a second field X of type Int16 gives "X short 2 2
        /// False". The first loop only counts fields to size the array.
        /// </summary>
        private void SetDefault()
        {
            arrFields.Clear();
            int kolFiel = 0;

            foreach (FieldInfo f in typeof(SegyStruct).GetFields())
            {
                kolFiel++;
            }
            fields = new string[kolFiel];
            int i = 0;
            foreach (FieldInfo f in typeof(SegyStruct).GetFields())
            {
                string fieldLine = "";
                int j = i + 1;
                if (f.FieldType.Name == "Int32")
                {
                    fieldLine = f.Name + " int " + j.ToString() + " 4 False";
                }
                else
                {
                    fieldLine = f.Name + " short " + j.ToString() + " 2 False";
                }
                fields[i] = fieldLine;
                arrFields.Add(fieldLine);
                i++;
            }//for
        }//SetDefault()
        /// <summary>
        /// Replaces arrFields with the lines of BaseFields.cfg, or returns false without touching
        /// arrFields when the file is absent.
        /// </summary>
        public bool loadConf()
        {
            string str = null;
            // As in saveConf, an empty m_WorkDir means the executable folder.
            string fileName = par_net.m_WorkDir + @"\BaseFields.cfg";
            if (String.IsNullOrEmpty(par_net.m_WorkDir)) fileName = Path.GetDirectoryName(Application.ExecutablePath) + @"\BaseFields.cfg";
            bool exists = File.Exists(fileName);

            if (exists == false) return false;

            StreamReader sr = new StreamReader(fileName);
            arrFields.Clear();
            while ((str = sr.ReadLine()) != null)
            {
                arrFields.Add(str);
            }

            sr.Close();
            return true;
        }
        /// <summary>
        /// Writes the grid to BaseFields.cfg, one line per row, replacing any earlier file. A null
        /// work folder is turned into an empty string so the length test below does not throw, and
        /// it then means the executable folder. Returns true whenever nothing throws.
        /// </summary>
        public bool saveConf()
        {
            string fileName = "";
            if (par_net.m_WorkDir == null) par_net.m_WorkDir = "";
            if (par_net.m_WorkDir.Length == 0)
            {
                fileName = Path.GetDirectoryName(
                Application.ExecutablePath) + @"\BaseFields.cfg";
            }
            else
            {
                fileName = par_net.m_WorkDir + @"\BaseFields.cfg";
            }

            arrFields.Clear();
            SetConf();
            StreamWriter sw = File.CreateText(fileName);

            for (int i = 0; i < arrFields.Count; i++)
            {
                string temp = (string)arrFields[i];
                sw.WriteLine(temp);
            }
            sw.Close();
            return true;
        }
        /// <summary>
        /// Full paths of the files to import, kept sorted and bound to listBoxFiles.
        /// </summary>
        private ArrayList list_Files = new System.Collections.ArrayList();

        private void buttonAddFiles_Click(object sender, EventArgs e)
        {
            openFileDialog1.Multiselect = true;
            openFileDialog1.FileName = "";
            openFileDialog1.Filter = "sgy files (*.sgy)|*.sgy|segy files (*.segy)|*.segy|dat files (*.dat)|*.dat|All files (*.*)|*.*";
            openFileDialog1.FilterIndex = 0;
            openFileDialog1.RestoreDirectory = true;
            DialogResult result = openFileDialog1.ShowDialog();

            if (result == DialogResult.OK)
            {
                foreach (String file in openFileDialog1.FileNames)
                {
                    list_Files.Add(file);
                }
                // Sorting keeps the paths in order, which is also the order in which w_DoWork adds
                // the files.
                list_Files.Sort();
                // Setting DataSource to null and back makes the list box read the ArrayList again,
                // since the list raises no change events itself.
                listBoxFiles.DataSource = null;
                listBoxFiles.Refresh();
                listBoxFiles.DataSource = list_Files;
                listBoxFiles.Refresh();
            }
        }

        /// <summary>
        /// Removes the selected file; listBoxFiles_MouseDown selects the item under the cursor
        /// before the menu opens.
        /// </summary>
        private void Delete_Click(object sender, EventArgs e)
        {
            int selInd = listBoxFiles.SelectedIndex;
            list_Files.RemoveAt(selInd);
            list_Files.Sort();
            ((CurrencyManager)listBoxFiles.BindingContext[list_Files]).Refresh();
            listBoxFiles.DataSource = null;
            listBoxFiles.Refresh();
            listBoxFiles.DataSource = list_Files;
            listBoxFiles.Refresh();
        }
        /// <summary>
        /// Runs on the UI thread after w_DoWork ends or throws.
        /// </summary>
        private void w_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            buttonOK.Enabled = true;
            // On failure the dialog stays open with the message shown, so the user can change
            // inputs and retry; on success the form is closed.
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message);
            }
            else
            {
                base.Close();
            }
        }
        /// <summary>
        /// Runs on the worker thread. Progress is measured in bytes: with files of 300 and 700
        /// bytes, the reports are 30 after the first file and 100 after the second.
        /// </summary>
        private void w_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            long lFullLen = GetFullLen(list_Files);
            long lDoneLen = 0;
            ParamView param = cgs.param;
            Base bs = new Base();
            bs.cgs = cgs;

            SetCgsArrConfig();
            bs.Serv_Name = param.Serv_Name;
            bs.NewBase(param.Base_Name);   // the name OK took from m_NewBaseName
           

            string firstStatus = "Wait First file";
            worker.ReportProgress(0, firstStatus);

            for (int i = 0; i < list_Files.Count; i++)
            {
                string fullName = (string)list_Files[i];
                bs.AddOneFile(fullName);
                string onefile = Path.GetFileName(fullName);
                lDoneLen += GetOneFileLen(fullName);
                // The product is taken in long before dividing, so large byte totals do not
                // overflow int.
                int iPercent = (int)(100 * lDoneLen / lFullLen);
                string fileStatus = onefile + " Success";
                worker.ReportProgress(iPercent, fileStatus);
            }
            // формируем новые параметры
            cgs.param = param;
            // сообщение об удачном завершении
            string caption = "Finish";
            MessageBoxButtons buttons = MessageBoxButtons.OK;
                                                       
            MessageBox.Show("New base created Success", caption, buttons);
        }
        /// <summary>
        /// Shows the status text and moves the bar; a percentage above 100 shows "Ready" instead.
        /// </summary>
        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Status1Label.Text = (string)e.UserState;
            if (e.ProgressPercentage <= 100)
            {
                ProgressBar1.Value = e.ProgressPercentage;
            }
            else
            {
                Status1Label.Text = "Ready";
            }

        }
        /// <summary>
        /// Sums the sizes of all listed files; a missing file throws out of the worker, and
        /// w_RunWorkerCompleted shows the message.
        /// </summary>
        private long GetFullLen(ArrayList ar)
        {
            long res = 0;
            for (int i = 0; i < ar.Count; i++)
            {
                string name = (string)ar[i];
                FileStream fs = File.OpenRead(name);
                res += fs.Length;
                fs.Close();
            }
            return res;
        }
        private long GetOneFileLen(string name)
        {
            long res = 0;
            FileStream fs = File.OpenRead(name);
            res = fs.Length;
            fs.Close();
            return res;
        }
        /// <summary>
        /// Any button press selects the item under the cursor, so the right-click menu's Delete
        /// acts on that item; clicks on empty space do nothing.
        /// </summary>
        private void listBoxFiles_MouseDown(object sender, MouseEventArgs e)
        {
            int index = this.listBoxFiles.IndexFromPoint(e.X, e.Y);
            if (index == -1) return;
            listBoxFiles.SelectedIndex = index;
            if ((e.Button & MouseButtons.Right) == MouseButtons.Right)
            {
                Point loc = listBoxFiles.PointToScreen(new Point(e.X, e.Y));
                MenuNewBase.Show(loc);
            }
        }

        private void but_Server_Click(object sender, EventArgs e)
        {
            GetServList();
        }
        /// <summary>
        /// Asks a new Base for its server list and binds the list box to it; when the list is
        /// empty, the previous binding stays. The cursor is reset only if GetListServ returns
        /// without throwing.
        /// </summary>
        private void GetServList()
        {
            Base bs = new Base();
            ParamView param = cgs.param;

            this.Cursor = Cursors.WaitCursor;
            bs.list_Serv.Clear();
            bs.GetListServ();
            if (bs.list_Serv.Count != 0)
            {
                listServers.DataSource = bs.list_Serv;
            }//if(bs.list_Serv.Count != 0)
            this.Cursor = Cursors.Default;
        }
        /// <summary>
        /// Copies the chosen server into c_Server, from which OK takes Serv_Name.
        /// </summary>
        private void listServers_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listServers.Items.Count == 0) return;
            c_Server.Text = listServers.SelectedItem.ToString();
        }
    }
}//namespace LanveRa
