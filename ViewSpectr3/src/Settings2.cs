/*
 * Edits the program's settings in a dialog whose values live in a Hashtable, hs, keyed by control
 * name. Init2 or Init3 take the caller's table and push its entries onto the controls through
 * ParamToForm and SetOneControl, which search the whole control tree by name and parse each value
 * by control type. FormToParam walks the same tree the other way to rebuild hs. SaveParam writes
 * hs as key=value lines to a .cfg file, and LoadParam reads that file back. The OK and count
 * buttons save before closing, and LogSave appends error text to a log file in the current
 * directory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace ViewSpectr3 {
	public partial class Settings2 : Form {
		private System.ComponentModel.IContainer components = null;

		public Settings2() {
			InitializeComponent();
		}

		/// <summary>
		/// Binds the form to the caller's table h, the same object and not a copy, and shows its
		/// values. The file list entry is emptied first, so the ListBox branch of SetOneControl
		/// finds only an empty segment and adds no stored files. SetOneControl has no PictureBox
		/// branch, so the picture box colour is rebuilt here from the signed ARGB integer in
		/// c_Color_int; for example "-65536" gives opaque red.
		/// </summary>
		public void Init2(ref Hashtable h)	{
			try {
				hs = h;
				if (hs.ContainsKey("listBoxFiles")) hs["listBoxFiles"] = "";
				this.ParamToForm();

				if(c_Color_int.Text.Length>0) {
					int c1 = Convert.ToInt32(c_Color_int.Text);
					color0 = Color.FromArgb(c1);
					pictureBox1.BackColor = color0;
				}
				if (hs.Contains("c_Email")) 
					this.c_Email.Text = (string)hs["c_Email"];

				if (hs.Contains("c_Key")) 
					this.c_Key.Text = (string)hs["c_Key"];

				// The interface list is replaced only when the Help folder next to the executable
				// yields at least one language; otherwise the designer's items stay.
				var lang3 = new Lang3();
				var str1 = System.IO.Path.GetDirectoryName(Application.ExecutablePath) + @"\Help";
				var langs = lang3.GetLangs(str1);
				if(langs.Count>0) {
					c_interf.Items.Clear();
					c_interf.Items.AddRange(langs.ToArray());
				}

			} catch (Exception ex) {
				// Errors here are shown to the user in a message box, whereas ParamToForm only
				// logs them.
				System.Windows.Forms.MessageBox.Show(ex.ToString());
			}
		}
		
		/// <summary>
		/// Works like Init2, but for a picked point: the trace number, time and Discret of tp and
		/// the colour c are written both to the controls and to hs.
		/// </summary>
		public void Init3(ref Hashtable h,TracePointXY tp,Color c) {
			try {
				hs = h;
				if (hs.ContainsKey("listBoxFiles")) hs["listBoxFiles"] = "";
				pictureBox1.BackColor=c;

				// The picked point and its colour are written into hs before ParamToForm runs at the
				// end, so the reapplied values match them rather than older stored ones.
				if (h.ContainsKey("c_CDP")) hs["c_CDP"]=tp.TraceNum.ToString();
				else hs.Add("c_CDP",tp.TraceNum.ToString());
				c_CDP.Text = tp.TraceNum.ToString();

				if (h.ContainsKey("c_Time")) hs["c_Time"]=tp.Time.ToString();
				else hs.Add("c_Time",tp.Time.ToString());
				c_Time.Text = tp.Time.ToString();

				if (h.ContainsKey("c_Diskret")) hs["c_Diskret"]=tp.Discret.ToString();
				else hs.Add("c_Diskret",tp.Discret.ToString());
				c_Diskret.Text = tp.Discret.ToString();
				
				// The colour is stored both as its R, G and B parts and as one ARGB integer;
				// c_Color_int is the value Init2 reads back.
				c_Color_R.Text = c.R.ToString();
				c_Color_G.Text = c.G.ToString();
				c_Color_B.Text = c.B.ToString();
				c_Color_int.Text = c.ToArgb().ToString();
				hs["c_Color_R"]=c_Color_R.Text;
				hs["c_Color_G"]=c_Color_G.Text;
				hs["c_Color_B"]=c_Color_B.Text;
				hs["c_Color_int"]=c_Color_int.Text;
				
				if(c_Color_int.Text.Length>0) {
					int c1 = Convert.ToInt32(c_Color_int.Text);
					Color c0 = Color.FromArgb(c1);
					pictureBox1.BackColor = c0;
				}
				// color0 keeps the colour in effect after the round trip through c_Color_int.
				color0 = pictureBox1.BackColor;
				
				if (hs.Contains("c_Email")) 
					this.c_Email.Text = (string)hs["c_Email"];

				if (hs.Contains("c_Key")) 
					this.c_Key.Text = (string)hs["c_Key"];

				// ParamToForm runs last; the point and colour keys in hs now hold the values above.
				this.ParamToForm();
				
			} catch (Exception ex) {
				System.Windows.Forms.MessageBox.Show(ex.ToString());
			}
		}

		/// <summary>
		/// For each table entry, searches the whole control tree for controls with that name. The
		/// try wraps the whole loop, so the first value that fails to parse ends the pass, later
		/// entries are not applied, and the error goes to LogSave.
		/// </summary>
		private void ParamToForm()	{
			try {							// Применямем параметры из файла к контролам на форме
				foreach(DictionaryEntry de in hs) { 
					SetOneControl(de.Key.ToString(),de.Value.ToString(),this.Controls);

				}
			} catch (Exception ex) {
				string str1="Svarog::Param::ParamToForm: "+ex.ToString();
				LogSave(str1);
			}
		}

		/// <summary>
		/// Rebuilds hs from the controls under maincontr, depth first. Children are visited before
		/// the control itself, so the contents of a GroupBox are saved even though the GroupBox is
		/// skipped. Entries go in with Add, which throws on a key already present, so hs must be
		/// empty first, as SaveParam ensures.
		/// </summary>
		public void FormToParam(Control.ControlCollection maincontr) {
			string str1="",str2="";
			try {

				int k=maincontr.Count;

				for(int i=0;i<k;i++) {
					Control con1=maincontr[i];
					if(con1.Controls.Count>0) {
						FormToParam(con1.Controls);
					}

					if(con1.GetType().Name=="Button")     continue;
					if(con1.GetType().Name=="Label")      continue;
					if(con1.GetType().Name=="GroupBox")   continue;

					str1=con1.Name;
					str2="";
					if(con1.GetType().Name=="TextBox")  {
						str2=con1.Text;
					}
					if(con1.GetType().Name=="TrackBar") {
						// A TrackBar is kept as three space-separated numbers, minimum, maximum
						// and value, such as "0 100 25", which SetOneControl splits back.
						str2=((TrackBar)con1).Minimum+" "+((TrackBar)con1).Maximum+" "+((TrackBar)con1).Value;
					}
					if(con1.GetType().Name=="PictureBox") {
						// The colour is saved as a signed ARGB integer; SetOneControl has no
						// branch that reads it back.
						str2=((PictureBox)con1).BackColor.ToArgb().ToString();
					}
					if(con1.GetType().Name=="RadioButton") {
						// bool.ToString gives "True" or "False", which both boolean branches of
						// SetOneControl accept.
						str2=((RadioButton)con1).Checked.ToString();
					}
					if(con1.GetType().Name=="CheckBox") {
						str2=((CheckBox)con1).Checked.ToString();
					}
					if(con1.GetType().Name=="ComboBox")    {
						// An empty combo box stores its first item, or nothing when the list is
						// empty. It is added and skipped at once, because the shared test below
						// would reject an empty value.
						if(((ComboBox)con1).Text==null)  {
							str2=(string)((ComboBox)con1).Items[0];
							hs.Add(str1,str2);
							continue;
						} else if(((ComboBox)con1).Text.Length==0) {
							if(((ComboBox)con1).Items.Count==0) continue;
							str2=(string)((ComboBox)con1).Items[0];
							hs.Add(str1,str2);
							continue;
						}
						str2=((ComboBox)con1).Text;
					}
					if(con1.GetType().Name=="ListBox") {
						if(((ListBox)con1).Items.Count==0) continue;
						string s1="";
						for(int j=0;j<((ListBox)con1).Items.Count;j++)  {
							s1+=((ListBox)con1).Items[j].ToString();
							// Items are joined with '|', which no file path holds, so a path with a
							// space comes back as one entry.
							if(j<((ListBox)con1).Items.Count-1) s1+="|";  
						}
						str2=s1;
					}
					// A grid is flattened row by row into one space-separated string with a
					// trailing space. A two-row, three-column grid becomes "a b c d e f ". Null
					// cells and empty values add nothing.
					if(con1.GetType().Name=="DataGridView") {
						if(((DataGridView)con1).Rows.Count==0) continue;

						int ncol=((DataGridView)con1).Columns.Count; // number of columns in a grid
						string ss="";
						for(int nr=0;nr<((DataGridView)con1).Rows.Count;nr++) {
							string ss2="";
							for(int nc=0;nc<ncol;nc++) {
								string ss3="";
								// an empty cell, such as those of the grid's new-entry row, holds null
								if(((DataGridView)con1).Rows[nr].Cells[nc].Value==null) continue;
								if(((DataGridView)con1).Columns.GetType() == Type.GetType("bool")) {
									ss3=((DataGridView)con1).Rows[nr].Cells[nc].Value.ToString();
								}
								if(((DataGridView)con1).Columns.GetType() == Type.GetType("int")) {
									ss3=((DataGridView)con1).Rows[nr].Cells[nc].Value.ToString();
								}
								if(((DataGridView)con1).Rows[nr].Cells[nc].Value.GetType() == Type.GetType("System.String")) {
									ss3=((DataGridView)con1).Rows[nr].Cells[nc].Value.ToString();
								}
								if(((DataGridView)con1).Rows[nr].Cells[nc].Value.GetType() == Type.GetType("System.Boolean")) {
									ss3=((DataGridView)con1).Rows[nr].Cells[nc].Value.ToString();
								}
								if(ss3!="") ss2+=ss3+" ";
							}
							ss+=ss2;
						}
						str2=ss;
					}
					// A control whose type is not handled here leaves str2 empty and is not saved.
					if(str1!="" && str2!="")  
						hs.Add(str1,str2);
				} //for
			} catch (Exception ex) {
				// The error is logged and the walk of this level stops.
				string str3="error in SetParam:"+ex.ToString();
				LogSave(str3);
			}
		}
		
		public void SaveParam() {	// Save paramerters from the form in the cfg file
			string fname=Application.UserAppDataPath+"\\"+Path.GetFileNameWithoutExtension(Application.ExecutablePath)+".cfg";
			// The old file is removed and hs emptied before the walk, so settings with no control
			// on this form are dropped from both. If the form yields nothing, no file is left.
			// After Init2 or Init3, hs is the caller's table, so that table changes too.
			File.Delete(fname);
			hs.Clear();
			FormToParam(this.Controls); // fill a hash hs[] param
			
			if(hs.Count>0) {
				StreamWriter sw=new StreamWriter(fname,false);
				foreach(DictionaryEntry de in hs) {
					// One key=value line is written per entry, in the table's enumeration order.
					string str1=de.Key+"="+de.Value;
					sw.WriteLine(str1);
				}
				sw.Close();
			}
		}
		
		public void LoadParam() {  // read param from the .cfg file
			string fname=Application.UserAppDataPath+"\\"+Path.GetFileNameWithoutExtension(Application.ExecutablePath)+".cfg";
			// With no file, the defaults go into hs only; ParamToForm is not run in this branch,
			// so the controls keep their designer values.
			if(!File.Exists(fname)) {
				hs.Add("c_View_pas",1);
				hs.Add("c_View_Gain",-15);
				hs.Add("c_View_vi",1);
				hs.Add("c_SpectrLen",7);
				hs.Add("c_SpecFolder","Spectrums");
				hs.Add("c_GraphFolder","Graphics");
				hs.Add("c_ColorFolder","Anom");
				hs.Add("c_NewroFolder","Newro");
				hs.Add("c_ViewSpectr","True");
				hs.Add("c_CountOneSpectr","True");
			} else {
				string str1="";
				StreamReader sr=new StreamReader(fname);
				while((str1=sr.ReadLine())!=null) {            // read all params
					string[] ss1=str1.Split('=');
					// A line is kept only if it splits on '=' into exactly two parts, so a value
					// that itself holds '=' is dropped.
					if(ss1.Length!=2) continue;

					// Later lines override earlier ones and any entry already in hs.
					if(hs.ContainsKey(ss1[0])) hs[ss1[0]]=ss1[1];
					else hs.Add(ss1[0],ss1[1]);   // add new param
				}
				sr.Close();
				
				this.ParamToForm();  // set params in the form

				// Set a lang	
				if(hs.Contains("c_interf")) {
					// The stored value is checked against the language codes in turn, and each
					// match overwrites c_lang, so the last matching code wins; "ru" selects item 1
					// and every other code item 0.
					var lang=(string)hs["c_interf"];
					if(lang.Length>0) {
						if(lang.Contains("ru")){
							c_interf.SelectedIndex=1;
							c_lang="ru-RU";
						}
						if(lang.Contains("en")){
							c_interf.SelectedIndex=0;
							c_lang="en-US";
						}
						if(lang.Contains("fr")){
							c_interf.SelectedIndex=0;
							c_lang="fr-FR";
						}
						if(lang.Contains("es")){
							c_interf.SelectedIndex=0;
							c_lang="es-ES";
						}
						if(lang.Contains("de")){
							c_interf.SelectedIndex=0;
							c_lang="de";
						}
						if(lang.Contains("pt")){
							c_interf.SelectedIndex=0;
							c_lang="pt";
						}
						if(lang.Contains("zh")){
							c_interf.SelectedIndex=0;
							c_lang="zh-CN";
						}
						if(lang.Contains("ar")){
							c_interf.SelectedIndex=0;
							c_lang="ar";
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Applies one value to each control named ParamName anywhere under maincontr, parsing it
		/// by the control's type.
		/// </summary>
		private void SetOneControl(string ParamName,string ParamValue,Control.ControlCollection maincontr) {
			int k=maincontr.Count;
			for(int i=0;i<k;i++) {
				Control con1=maincontr[i];
				if(con1.Controls.Count>0) {
					SetOneControl(ParamName,ParamValue,con1.Controls);
				}

				if(ParamName==con1.Name) {
					if(con1.GetType().Name=="TextBox") {
						con1.Text=ParamValue;
					}
					if(con1.GetType().Name=="TrackBar") {
						string[] ss1=ParamValue.Split(' ');
						// A TrackBar value without exactly three parts is ignored; a part that
						// Convert.ToInt32 cannot parse throws back to ParamToForm.
						if(ss1.Length==3) {
							((TrackBar)con1).Minimum=Convert.ToInt32(ss1[0]);
							((TrackBar)con1).Maximum=Convert.ToInt32(ss1[1]);
							((TrackBar)con1).Value=Convert.ToInt32(ss1[2]);
						}
					}
					// Any value other than "true" or "True" unchecks the box.
					if(con1.GetType().Name=="CheckBox") {
						if(ParamValue=="true" || ParamValue=="True") {
							((CheckBox)con1).Checked=true;
						} else {
							((CheckBox)con1).Checked=false;
						}
					}
					if(con1.GetType().Name=="RadioButton") {
						// A radio button is only ever switched on here, never off; the value saved
						// for it is "True" or "False".
						if(ParamValue=="true" || ParamValue=="True") {
							((RadioButton)con1).Checked=true;
						}
					}
					// SelectedItem is set before Text, so a value that is not among the items
					// still shows as the box's text.
					if(con1.GetType().Name=="ComboBox") {
						((ComboBox)con1).SelectedItem=ParamValue;
						((ComboBox)con1).Text=ParamValue;
					}
					// For example "a|b|c" adds three items, while empty parts, as in "" or "a||b",
					// are skipped. Items are added after those already in the box.
					if(con1.GetType().Name=="ListBox") {
						string[] ss=ParamValue.Split('|');
						for(int j=0;j<ss.Length;j++) {
							if(ss[j].Length==0) continue;
							((ListBox)con1).Items.Add(ss[j]);
						}
					}
					// The flat string is cut into rows of ncol values. The trailing space of a
					// saved grid yields one extra empty part, which the integer division drops: "a
					// b c d e f " splits into 7 parts, and 7/3 = 2 rows.
					if(con1.GetType().Name=="DataGridView") {
						string[] ss3=ParamValue.Split(' ');
						int ncol=((DataGridView)con1).Columns.Count;
						// A grid with no columns is skipped, which also keeps the division below
						// from dividing by zero.
						if(ncol==0) continue;
						int nrow=ss3.Length/ncol;
						for(int j=0;j<nrow;j++)  {    
							string[] ss4=new string[ncol];
							for(int nc=0;nc<ncol;nc++) {
								int nss=j*ncol+nc;
								ss4[nc]=ss3[nss];
							}
							((DataGridView)con1).Rows.Add(ss4);
						}
					}
				}


			}
		}
		
		/// <summary>
		/// Appends str to a log file in the current working directory. The file name is made once,
		/// on the first call, from the month, day, year, hour, minute and second without padding.
		/// </summary>
		public void LogSave(string str) { // запись лога
			lock(this) {               // the block will be available only in one thread
				if(LogName=="") {
					var now=DateTime.Now;
					LogName="_Log_"+now.Month+now.Day+now.Year+"__"+now.Hour+now.Minute+now.Second;
					LogName=LogName.Replace('.','_');
					LogName=LogName.Replace(':','_');
					LogName+=".txt";
				}

				var cd=System.IO.Directory.GetCurrentDirectory();
				var fnam=cd+"\\"+LogName;
				System.IO.StreamWriter sw=null;
				int tries=0;
				// Opening is tried up to 100 times in a row with no delay; failures are swallowed,
				// and the message is lost if every attempt fails.
				while(sw==null && tries<100) {
					tries++;
					try {
						sw=new System.IO.StreamWriter(fnam,true);
						sw.WriteLine(str);
					} catch(Exception) {
					}
				}
				if(sw!=null) sw.Close();
			}
		}

		private void but_AddFiles_Click(object sender,EventArgs e) {
			// FilterIndex is 1-based, so 2 preselects the .segy filter.
			OpenFileDialog openFileDialog1= new OpenFileDialog() {
			Multiselect = true,
			FileName = "",
			Filter = "sgy files (*.sgy)|*.sgy|segy files (*.segy)|*.segy|SEG files (*.seg)|*.seg|All files (*.*)|*.*",
			FilterIndex = 2,
			RestoreDirectory = true
			};

			DialogResult dr=openFileDialog1.ShowDialog();
			if (dr==DialogResult.OK) {

				string[] names=openFileDialog1.FileNames;
				foreach(string s in names) {
					// New names are appended to list_Files, so picking a file again lists it
					// twice; the list is sorted after each pick.
					list_Files.Add(s);
				}
				list_Files.Sort();

				// DataSource is cleared first so that assigning the same list object again makes
				// the box reread it.
				listBoxFiles.DataSource=null;
				listBoxFiles.Refresh();
				listBoxFiles.DataSource=list_Files;
				listBoxFiles.Refresh();
			}
		}

		private void but_Clear_Click(object sender, EventArgs e) {
			list_Files.Clear();
			// The emptied list is not bound again: Mono's ListBox throws when bound to an empty
			// list, and Add files binds the list again.
			listBoxFiles.DataSource=null;
			listBoxFiles.Refresh();
		}
		
		private void but_Param_OK_Click(object sender, EventArgs e) {
			// c_lang takes the selected item of c_interf as it stands, not one of the codes that
			// LoadParam sets.
			c_lang=(string)c_interf.SelectedItem;
			
			this.SaveParam();
			DialogResult=DialogResult.OK;
		}
		
		private void but_param_Cancel_Click(object sender, EventArgs e) {
			// Nothing is saved, so the .cfg file keeps its previous contents.
			DialogResult=DialogResult.Cancel;
		}

		private void but_Count_Spec_Click(object sender, EventArgs e) {
			this.SaveParam();
			DialogResult=DialogResult.OK;
			// Saves and closes like OK, but also sets r_Run to 1 and leaves c_lang unchanged.
			r_Run=1;
		}
	}
}
