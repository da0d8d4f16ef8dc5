/*
 * Two forms that inspect the trace headers of a file read through SegyFile. Check_sgy checks that
 * the file exists and can be opened, opens it in its shared SegyFile with Max_Traces set to 100,
 * and looks for header fields whose values across the loaded traces could be bin numbers, listing
 * those values in a grid; on failure it leaves the reason in Mess. ViewFileHeader reads a range of
 * traces with its own SegyFile and shows chosen header fields as a table, one row per field and
 * one column per trace. Both expect header tables of boxed Int16 or Int32 values, as Trass builds
 * them.
 */
using System;
using System.Collections;
using System.Linq;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace LanveRa
{
    public class Check_sgy : Form
    {
        private DataGridView dataGridView1;
        /// <summary>
        /// Shared by CheckFile and GetXYbinsNames: the traces CheckFile loads are the ones
        /// GetXYbinsNames scans.
        /// </summary>
        private SegyFile sy = new SegyFile();
        /// <summary>
        /// Text of the last failure, for the caller to show.
        /// </summary>
        public string Mess = "";
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public Check_sgy()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns true when the file exists, opens for reading and SegyFile.GetFormat succeeds on
        /// it; after OpenFile only the GetFormat result decides.
        /// </summary>
        public bool CheckFile(string name)
        {
            bool ret = File.Exists(name);
            if (!ret)
            {
                Mess = String.Format("File '{0}' not exist", name);
                return false;
            }
            FileStream fs;
            try
            {
                // Opening and closing at once only tests access; an IOException, such as a file
                // locked by another process, gives the in-use message.
                fs = File.OpenRead(name);
                fs.Close();
                fs.Dispose();
            }
            catch (IOException)
            {
                Mess = String.Format("Can't open File '{0}' may be in use", name);
                return false;
            }
            sy.Max_Traces = 100;
            sy.OpenFile(name, 0, false, 0);
            ret = sy.GetFormat(name);
            if (!ret)
            {
                Mess = String.Format("Can't get File param '{0}' ", name);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Every key of the first trace's header, less the coordinate, scale, trace type, length,
        /// interval and time fields skipped below, is gathered across all loaded traces and kept
        /// unless two neighbouring traces both hold 0 or both hold the same negative value. At
        /// least two such fields are needed, and each becomes one grid row of its values. On
        /// failure in CheckFile its Mess is replaced by a general message.
        /// </summary>
        public bool GetXYbinsNames(string name)
        {
            bool ret = CheckFile(name);
            if (!ret)
            {
                Mess = String.Format("Can't Check File '{0}' ", name);
                return false;
            }
            if (sy.TrasList.Count == 0)
            {
                Mess = String.Format("No traces in File '{0}' ", name); 
                return false;
            }

            int nTraces = sy.TrasList.Count;
            ArrayList candidates = new ArrayList();
            ArrayList candidateNames = new ArrayList();
            Trass t1 = (Trass)sy.TrasList[0];
            Hashtable h1 = t1.Header;
            // Hashtable enumeration order is unspecified, so the row order of the candidates is
            // not tied to the header layout.
            foreach (DictionaryEntry hy in h1)
            {
                string key = (string)hy.Key;
                if (key == "CoordUnits") continue;
                if (key == "Distance") continue;
                if (key == "SouseX") continue;
                if (key == "SouseY") continue;
                if (key == "ReceivX") continue;
                if (key == "ReceivY") continue;
                if (key == "ScaleCoord") continue;
                if (key == "ScaleElevDep") continue;
                if (key == "TraceType") continue;
                if (key == "TraceLength") continue;
                if (key == "SampleInterv") continue;

                if (key == "YearData") continue;
                if (key == "Day") continue;
                if (key == "Hour") continue;
                if (key == "Minute") continue;
                if (key == "Second") continue;


                object value = hy.Value;
                // The type comes from the first trace; a value that is neither Int32 nor Int16
                // leaves all entries zero, which with two or more traces rejects the field.
                Type oType = value.GetType();
                int[] h2 = new int[nTraces];
                for (int i2 = 0; i2 < nTraces; i2++)
                {
                    t1 = (Trass)sy.TrasList[i2];
                    if (oType.Name == "Int32")
                    {
                        h2[i2] = (int)t1.Header[key];
                    }
                    if (oType.Name == "Int16")
                    {
                        h2[i2] = (Int16)t1.Header[key];
                    }
                }

                bool candidate = true;
                // Only adjacent pairs are checked: 0, 0, 5 is rejected at the first pair and -3,
                // -3 is rejected, while 5, 5 and -3, -4 are kept. With a single trace the loop
                // does not run, so every remaining field is a candidate.
                for (int ii = 0; ii < h2.Length - 1; ii++)
                {
                    if (h2[ii] == 0 && h2[ii + 1] == 0)
                    {
                        candidate = false;
                        break;
                    }
                    if (h2[ii] < 0 && h2[ii + 1] < 0 && h2[ii] == h2[ii + 1])
                    {
                        candidate = false;
                        break;
                    }
                }
                if (!candidate)
                {
                    h2 = null;
                    continue;
                }
                else
                {
                    candidates.Add(h2);
                    candidateNames.Add(key);
                }
            }
            if (candidates.Count < 2)
            {
                Mess = String.Format("Not found any possible fields (Xbin, Ybin)\n in traces headers of File '{0}' ", name);
                return false;
            }
            // One column per trace plus one extra, which the trailing empty string from Split
            // fills.
            dataGridView1.ColumnCount = nTraces + 1;
            for (int i3 = 0; i3 < candidates.Count; i3++ )
            {
                int[] trs = (int[])candidates[i3];
                string s = "";
                for (int ii = 0; ii < trs.Length; ii++)
                {
                    s += String.Format("{0} ", trs[ii]);
                }
                // Each value is followed by a space, so splitting gives one extra empty element:
                // values 7 and 8 give "7 8 " and then 7, 8 and an empty cell, matching the column
                // count.
                string[] strmas = s.Split(' ');
                dataGridView1.Rows.Add(strmas);
            }
            return true;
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
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView1
            // 
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Location = new System.Drawing.Point(12, 12);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.Size = new System.Drawing.Size(240, 150);
            this.dataGridView1.TabIndex = 0;
            // 
            // Check_sgy
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(736, 298);
            this.Controls.Add(this.dataGridView1);
            this.Name = "Check_sgy";
            this.Text = "Check_sgy";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);

        }
    }
    public class ViewFileHeader : Form
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private DataGridView dataGridView1;
        public string filename;
        public ArrayList arrSegyStruct = new ArrayList();
        /// <summary>
        /// Header keys to display, one grid row each; Init and Run2 do nothing while it is empty.
        /// </summary>
        public ArrayList CheckFields = new ArrayList();
        /// <summary>
        /// Index of the first trace shown; that many traces are read and discarded first.
        /// </summary>
        public int  startTrace = 0;
        /// <summary>
        /// Most traces shown; fewer appear if the file ends first.
        /// </summary>
        public int numTrass = 100;
        /// <summary>
        /// Its segystru is handed as the header layout to each SegyFile this form creates.
        /// </summary>
        public  MyConfid cgs = new MyConfid();

        public ViewFileHeader()
        {
            InitializeComponent();
        }

        /// <summary>
        /// this.Name is the control name, so the window caption keeps the designer text.
        /// </summary>
        public void Init(string name, int startt, int num)
        {
            if (CheckFields.Count == 0) return;
            filename = name;
            startTrace = startt;
            numTrass = num;
            this.Name = filename;
            Run2();
        }
        /// <summary>
        /// Column 0 names the field and each further column is one trace, labelled by its absolute
        /// index, so startTrace 200 with three traces gives columns 200, 201 and 202. Returns
        /// without showing the form when no traces could be read.
        /// </summary>
        public void Run2()
        {
            if (CheckFields.Count == 0) return;
            ArrayList arrTrace = GetTracesArr();
            if (arrTrace == null || arrTrace.Count == 0) return;
            DataGridViewCellStyle dtStyle = new DataGridViewCellStyle();
            dtStyle.BackColor = Color.Beige;
            dtStyle.Font = new Font("Verdana", 10, FontStyle.Bold);
            dataGridView1.ColumnHeadersDefaultCellStyle = dtStyle;
            dataGridView1.ColumnCount = arrTrace.Count + 1;
            dataGridView1.ColumnHeadersVisible = true;
            dataGridView1.Columns[0].Name = "Segy Field";
            for (int i = 0; i < arrTrace.Count; i++)
            {
                int num1 = i + startTrace;
                dataGridView1.Columns[i + 1].Name = num1.ToString();
                dataGridView1.Columns[i + 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            }
            for (int i = 0; i < CheckFields.Count; i++)
            {
                string[] structValues = new string[arrTrace.Count + 1];
                structValues[0] = (string)CheckFields[i];
                string s1 = (string)CheckFields[i];
                for (int j = 1; j < arrTrace.Count + 1; j++)
                {
                    // Convert.ToInt32 accepts both boxed Int16 and Int32 values, and a key missing
                    // from the header gives null, which converts to 0.
                    int value = Convert.ToInt32(((Trass)arrTrace[j - 1]).Header[s1]);
                    structValues[j] = value.ToString();
                }
                dataGridView1.Rows.Add(structValues);
            }
            Show();
        }

        /// <summary>
        /// Opens a fresh SegyFile, skips startTrace traces and collects up to numTrass more.
        /// Returns null after a message if the file ends while skipping, otherwise a list that may
        /// be shorter than numTrass or empty; sl is disposed on both paths.
        /// </summary>
        ArrayList GetTracesArr()
        {
            SegyFile sl = new SegyFile();
            sl.arrSegyStruct = cgs.segystru;
            sl.GetFormat(filename);
           
            bool ret = true;
            ArrayList arrTrace = new ArrayList();
            // With startTrace 0 nothing is skipped and ret stays true.
            for (int i = 0; i < startTrace; i++)
            {
                ret = sl.GetOneTrace(filename);
                if (!ret)
                {
                    break;
                }
            }
            if (!ret)
            {
                MessageBox.Show("ViewFileHeaders::GetTraceArr : Start trace are too big");
                sl.Dispose();
                return null;
            }
            for (int i = 0; i < numTrass; i++)
            {
                ret = sl.GetOneTrace(filename);
                if (ret)
                {
                    Trass t1 = new Trass();
                    // Each stored trace gets its own copy of the samples but shares the header
                    // table that sl.traceOne holds at that moment.
                    t1.InitFromTrass(sl.traceOne);
                    arrTrace.Add(t1);
                }
                else break;
            }
            sl.Dispose();
            return arrTrace;
        }
        #region Windows Form Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView1
            // 
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView1.Location = new System.Drawing.Point(0, 0);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.Size = new System.Drawing.Size(589, 297);
            this.dataGridView1.TabIndex = 0;
            // 
            // ViewFileHeader
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(589, 297);
            this.Controls.Add(this.dataGridView1);
            this.Name = "ViewFileHeader";
            this.Text = "ViewFileHeader";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

    }


}
