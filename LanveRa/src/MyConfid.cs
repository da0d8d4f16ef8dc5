/*
 * A user control that keeps the program's configuration, runs job classes found in libraries by
 * reflection, writes a log and sends error mail. Configuration lines are read into arrConfigValues
 * as section, name and value entries, copied into param_net by ConfToStruct, and rebuilt from
 * param_net by StructToConf before writeToFile saves them. Library paths are gathered once into
 * arrLibName. FillParamForTree or FillJobStruc then finds the class named by a job, creates it and
 * stores the instance in the job, and ExecMetod calls Execut on that stored instance. WorkDir,
 * ProjectName and LogName are shared with LogSave, which every failing path uses to record its
 * error.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Data;
using System.Drawing;
using System.Management;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;


using System.Windows.Forms;

namespace LanveRa {
	/// <summary>
	/// Summary description for MyConfid.
	/// </summary>
	public class MyConfid : System.Windows.Forms.UserControl {
		/// <summary>
		/// Filled by getFromFile, InitPar or StructToConf; GetSections, GetOneSection and
		/// WriteOneSection read it in list order.
		/// </summary>
		public ArrayList arrConfigValues = new ArrayList();	// все значения главного config-а
		public string LogName = "";
		public string WorkDir = "";
		public string ProjectName = "";
		public string UpdateFolder = "";
		public string JobName = "";
		public ArrayList JOB = new ArrayList();
		public ArrayList arrLibName = new ArrayList();
		public string ConfigPathName;

		public Param_Net param_net;			// параметры сети
		public ParamView param;				// параметры для просмотра  
		public GeomStruct Gpar;
		public string FileName="";			// имя файла

		public ArrayList segystru = new ArrayList(); // сегийные структуры и даты появления первого тр

		public AnomalStruct Apar=new AnomalStruct();   // параметры Аномал препроцессинга

		public RunStruct Rpar=new RunStruct();         // параметры модуля Analize

		private System.Windows.Forms.DataGridView dataGridView1;
		private System.Windows.Forms.DataGridViewTextBoxColumn Section;
		private System.Windows.Forms.DataGridViewTextBoxColumn fName;
		private System.Windows.Forms.DataGridViewTextBoxColumn StrValue;

		/// <summary>
		/// Each entry holds five space-separated tokens: a field name, its type, a number, a byte
		/// size that matches the type (4 for int, 2 for short), and a flag.
		/// </summary>
		public string[] Base_Fields_Names=             // ==== факультативные и общие поля для заголовков траерторий
		{
			"NumInReel int 1 4 False", "FFID int 2 4 True", "NumInFFID int 3 4 False", "ESP int 4 4 False",
			"CDP int 5 4 False", "NinCDP int 6 4 False", "trid short 14 2 False", "VertSumm short 15 2 False",
			"HorSumm short 16 2 False", "Distance int 9 4 True", "gelev int 10 4 False", "selev int 11 4 False",
			"sdepth int 12 4 False", "gdel int 13 4 False", "sdel int 14 4 False", "swdep int 15 4 False",
			"gwdep int 16 4 False", "scalel short 34 2 False", "scalelco short 35 2 False", "SouseX int 18 4 True",
			"SouseY int 19 4 True", "ReceivX int 20 4 True", "ReceivY int 21 4 True", "counit short 44 2 False",
			"wevel short 45 2 False", "swevel short 46 2 False", "SousUpholl short 47 2 False",
			"RecievUpholl short 48 2 False", "SousStatic short 49 2 False", "RecievStatic short 50 2 False",
			"TotalStatic short 51 2 False", "MuteStart short 55 2 False", "MuteEnd short 56 2 False",
			"Xbin int 47 4 True", "Ybin int 48 4 True","LinePP short 97 2 False","LinePV short 98 2 False"
			
		}; //============================
		public int NTH;
		public int ProgressNum;
		
				
		public MyConfid() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Builds the same path that GetConf and SetConf build for themselves, from the
			// executable's folder and product name.
			ConfigPathName = System.IO.Path.GetDirectoryName(Application.ExecutablePath)+"\\"+Application.ProductName+".cfg"; 
			

		}

		/// <summary>
		/// Appends every file in UpdateFolder whose name ends in ".dll", in any letter case, to
		/// arrLibName; callers run it only while that list is empty, so the list is not filled
		/// twice. An empty UpdateFolder defaults to the executable's folder, and that value is kept
		/// in the field. Returns false after logging when no library is found or the folder cannot
		/// be read.
		/// </summary>
		public bool GetLibNames() { // get all dll file names in current dir
			try {
				if(UpdateFolder.Length == 0) {
					UpdateFolder =  System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
				}

				string[] fileNames = Array.FindAll(Directory.GetFiles(UpdateFolder), f => f.ToLower().EndsWith(".dll"));
				if(fileNames.Length == 0) {
					string str = string.Format("MyConfid::GetLibNames - Can't find any dll in {0}",UpdateFolder);
					LogSave(str);
					return false;
				}
			
				for(int i=0;i<fileNames.Length;i++) {
					arrLibName.Add(fileNames[i]);
				}

				
			} catch(Exception ex){
				string str=string.Format("MyConfid::GetLibNames - {0}",ex.ToString());
				LogSave(str);
				return false;
			}
			return true;

		}

		/// <summary>
		/// Returns the names of all classes in the listed libraries, skipping the Common library
		/// and classes named _Example. A library that cannot be loaded is passed over; any other
		/// failure returns null.
		/// </summary>
		public ArrayList GetModuleNames() { // возвращает список классов, которые содержатся все библиотеках
			ArrayList arrNames = new ArrayList();

			try {			
				if(arrLibName.Count == 0) {
					bool rt = GetLibNames();
					if(rt == false) {
						string str=string.Format("MyConfid::GetModuleNames - Can't  GetLibNames()");
						LogSave(str);
						return null;
					}
				}

				foreach (string f in arrLibName) {
					string n1 = Path.GetFileNameWithoutExtension(f);	// library name
					if(n1 == "Common") {
						continue;
					}
					// Loads the assembly by name, not by the full path found above; a library that
					// cannot be loaded so, such as one that is not a managed assembly, is passed over,
					// as in FillJobStruc.
					Assembly a;
					try {
						a = Assembly.Load(n1);						// Load DLL
					} catch(Exception) {
						continue;
					}
					Type[] ts = a.GetTypes();						// Get classes
					foreach(Type t in ts) {							// interate over classes
						if(t.Name != "_Example")						
							arrNames.Add(t.Name);						// append class name to store array
					}
				}

				return arrNames;
			
			} catch(Exception ex){
				string str=string.Format("MyConfid::GetLibNames - {0}",ex.ToString());
				LogSave(str);
				return null;
			}
		}

		/// <summary>
		/// Looks through the libraries for a class whose name equals job.Name, stores its library
		/// name, and, if the class has GetDefaultParam, creates an instance and keeps it with its
		/// type and the list GetDefaultParam returns when given an empty list. A matching class
		/// without that method leaves job.obj null, so the search goes on in the next library. It
		/// returns true whether or not a class is found, so callers must test job.obj.
		/// </summary>
		public bool FillParamForTree(ref JobStru job) {  // Example: job = {Name='Doing nothing'} 

			object[] obj2=null;
			if(arrLibName.Count == 0) {
				bool rt = GetLibNames();
				if(rt == false) {
					string str=string.Format("MyConfid::FillParamForTree - Can't  GetLibNames()");
					LogSave(str);
					return false;
				}
			}
			object[] p = {new ArrayList()};
			obj2 = p;

			MethodInfo mi = null;
			Assembly a = null;
			string n1="";

			foreach(string f in arrLibName) {
				try {
					n1 = Path.GetFileNameWithoutExtension(f);
					a = Assembly.Load(n1);
				} catch(Exception ee) {
					string ch1 = ee.ToString();
					continue;
				}
				Type[] ts = a.GetTypes();							// Получаем список имен классов
				foreach(Type t in ts) {
					if(t.Name == job.Name) {
						job.LibName = n1;
						// GetMethod by name alone finds only a single public method with this
						// name.
						mi = t.GetMethod("GetDefaultParam");
						if(mi != null) {
							object ob3 = Activator.CreateInstance(t);
							object ob = mi.Invoke(ob3, obj2);	// Get value
						
							job.obj = ob3;						// Создаем объекты тестируемого класса
							job.t = t;
							job.par = (ArrayList)ob;
						}
						break;
					}
				} // end loop over classes
				if(job.obj != null) break; // the entire object is found
			} // end loop over libraries

			return true;
		}

		/// <summary>
		/// Finds and creates the job's class like FillParamForTree, but prepares the instance by
		/// calling Initt and then InitParam. Only a class that has Initt is created, and InitParam
		/// is then called through mi1 with no null check. The instance and type stored here are
		/// what ExecMetod later uses.
		/// </summary>
		public bool FillJobStruc(ref JobStru job) {
			object[] obj2=null;
			if(arrLibName.Count == 0) {
				bool rt = GetLibNames();
				if(rt == false) {
					string str=string.Format("MyConfid::FillJobStruc - Can't  GetLibNames()");
					LogSave(str);
					return false;
				}
			}
			// A missing or empty par hands InitParam an empty list.
			if(job.par != null && job.par.Count > 0) {
				object[] p = {job.par};
				obj2 = p;
			} else {
				object[] p = {new ArrayList()};
				obj2 = p;
			}

			// Initt receives five strings in this order: working folder, project name, "job", "1"
			// and the job's ID.
			string [] p2 = new string[]{WorkDir,ProjectName,"job", "1", job.ID.ToString()};

			MethodInfo mi = null, mi1=null;

			Assembly a = null;
			string n1="";

			foreach(string f in arrLibName) {
				try {
					n1 = Path.GetFileNameWithoutExtension(f);
					a = Assembly.Load(n1);
				} catch(Exception ee) {
					string ch1 = ee.ToString();
					continue;
				}
				Type[] ts = a.GetTypes();							// Получаем список имен классов
				foreach(Type t in ts) {
					if(t.Name == job.Name) {
						job.LibName = n1;
						mi = t.GetMethod("Initt");
						mi1 = t.GetMethod("InitParam");
						if(mi != null) {
							object ob3 = Activator.CreateInstance(t);
							mi.Invoke(ob3, p2);	// init
							mi1.Invoke(ob3, obj2);	// Set parameters
						
							job.obj = ob3;						// Создаем объекты тестируемого класса
							job.t = t;
						}
						break;
					}
				} // end loop over classes
				if(job.obj != null) break; // the entire object is found
			} // end loop over libraries

			return true;
		}

		/// <summary>
		/// Loads the library named by job.LibName, which must be set already, and builds a fresh
		/// instance for each call, running Initt, InitParam and Execut in turn. Returns null when
		/// no class of that name exists or anything throws; a class found without Initt still
		/// returns null, because arrRet stays unset.
		/// </summary>
		public ArrayList ExecMetod_old(JobStru job, ArrayList ar1) {
			ArrayList arrRet=null;
			object[] obj2=null;
			bool Flag = false;

			string dllname=job.LibName;
			string nn=job.Name;

			try {

			if(job.par != null && job.par.Count > 0) {
				object[] p = {job.par};
				obj2 = p;
			} else {
				object[] p = {new ArrayList()};
				obj2 = p;
			}


			string [] p2 = new string[]{WorkDir,ProjectName,"job", "1", job.ID.ToString()};

			object[] obj = {ar1};

			MethodInfo mi = null, mi1=null, mi2 = null;


			Assembly a = Assembly.Load(dllname);			// Load DLL
			Type[] ts = a.GetTypes();							// Получаем список имен классов
			foreach(Type t in ts) {
				if(t.Name == nn) {
					mi = t.GetMethod("Initt");
					mi1 = t.GetMethod("InitParam");
					mi2 = t.GetMethod("Execut");
					if(mi != null) {
						object ob3 = Activator.CreateInstance(t);
						mi.Invoke(ob3, p2);	// init
						mi1.Invoke(ob3, obj2);	// Set parameters
						object ob5 = mi2.Invoke(ob3,obj);	// execute
						arrRet = (ArrayList)ob5;
					}
					Flag = true;
					break;
				}
			} // end loop over classes
			
			if(Flag) {
				return arrRet;
			}
			return null;

		} catch(Exception e){
			string str= "MyConfid::ExecMetod: " + e.ToString();
			LogSave(str);
			return null;
		}
	}

		/// <summary>
		/// Calls Execut on the instance already stored in job.obj, so FillJobStruc must have run
		/// first; a null job.t throws and is logged, giving null.
		/// </summary>
		public ArrayList ExecMetod(JobStru job, ArrayList ar1) { // мож-но использовать прямо объект
			ArrayList arrRet=null;

			try {

				object[] obj = {ar1};

				Type t = job.t;
				MethodInfo mi = t.GetMethod("Execut");
				if(mi != null) {
					object ob3 = job.obj;
					object ob5 = mi.Invoke(ob3,obj);	// execute
					arrRet = (ArrayList)ob5;
				}
			
				return arrRet;

			} catch(Exception e){
				string str= "MyConfid::ExecMetod: " + e.ToString();
				LogSave(str);
				return null;
			}
		}

		/// <summary>
		/// Reads the configuration file into arrConfigValues, clearing it first. A line that
		/// contains "[" but not "[Font:" starts a section, and its brackets are trimmed. Any other
		/// line splits at its first space into name and value, so "Port_Init 1300" gives name
		/// Port_Init and value "1300". A name that contains Vertic_Txt takes the next lines as a
		/// multi-line value joined with "\n". Returns false without logging on any error.
		/// </summary>
		public bool getFromFile(string name) {       // получить конфиг файл
			try {
				using (StreamReader objReader = new StreamReader( name )) {
					string l = null;

					char ch = ' ';
					MyConfidStruct my = new MyConfidStruct();
					arrConfigValues.Clear();
					bool again = false;
					// The again flag makes the loop process the line that ended a Vertic_Txt block
					// instead of reading a new one.
					while (again || (l = objReader.ReadLine())!=null) {
						again = false;
						if( l.Contains("[") == true  && l.Contains("[Font:") == false) {
							my.sect = l.Trim('[');
							my.sect = my.sect.Trim(']');
							continue;
						}
						string[] words = l.Split(ch);
						my.name = words[0];
						my.val = "";
						// Joining the remaining words with single spaces rebuilds the text after
						// the first space exactly, including runs of spaces, which show up as
						// empty words.
						for(int i=1;i<words.Length;i++) {
							my.val += words[i];
							if(i < (words.Length - 1) ) {
								my.val += " ";
							}
						}

						if(my.name.IndexOf("Vertic_Txt") >= 0 ) {
							while((l = objReader.ReadLine()) != null) {
								// The block ends at the next line that contains Vertic_Txt or "[";
								// that line is not added to the value.
								if( l.IndexOf("Vertic_Txt") >= 0) break;
								if( l.IndexOf("[") >= 0) break;
								my.val += "\n";
								my.val += l;
							}
							arrConfigValues.Add(my);
							if(l != null) {
								again = true;
							}
							continue;
						}
					
						arrConfigValues.Add(my);
					}

					objReader.Close();
				}
			}
			catch (System.Exception e) {
				string str;
				str= e.ToString();
				return false;
				
			}
			return true;
		}

		/// <summary>
		/// Writes each section to name plus ".tmp": the first call creates the file, the rest
		/// append. Only after every section is written is the real file deleted and replaced, so a
		/// failed write leaves the old file in place. Any section write that fails returns false at
		/// once.
		/// </summary>
		public bool writeToFile(string name) { // записать конфиг маин
				ArrayList awl = GetSections();
				string fname = name + ".tmp";
				File.Delete(fname);
			
				int n = 0;
				foreach(string s in awl) {
					if (n == 0) {
						bool rt_ = WriteOneSection(fname, s, false);
						if(rt_ == false) return false;
					} else {
						bool rt_ = WriteOneSection(fname, s, true);
						if(rt_ == false) return false;
					}
					n++;
				}

				File.Delete(name);
				File.Move(fname, name);
			return true;
		} 
		
		/// <summary>
		/// Adds a section name each time the section changes from the entry before, so entries must
		/// be grouped by section. Otherwise a section is listed twice and writeToFile writes its
		/// block twice.
		/// </summary>
		public ArrayList GetSections() { // составляет ArrayList from Sections
			ArrayList arrRet = new ArrayList();
			string str="";
			foreach(MyConfidStruct t in arrConfigValues) {
				if(str.Length == 0) {
					str=t.sect;
					arrRet.Add(str);
				}
				if(str != t.sect) {
					str=t.sect;
					arrRet.Add(str);
				}
			}
			return arrRet;
		}

		/// <summary>
		/// Uses the second space-separated word of the first entry with the given name, so a value
		/// of "x 42" sets val to 42. A value with one word, or a word that does not parse, leaves
		/// val unchanged.
		/// </summary>
		public void GetOneConfValue(string name, ref int val) {
			for(int i=0;i<arrConfigValues.Count;i++) {
				MyConfidStruct t = (MyConfidStruct)arrConfigValues[i];
				if(t.name == name) {
					string[] words = t.val.Split(' ');
					try {
						val = Convert.ToInt32(words[1]);
					}
					catch {
					}
					break;
				}
			}
		}

		public ArrayList GetOneSection(string sect) { // выдает ArrayList one section 
			ArrayList arrRet = new ArrayList();
			foreach(MyConfidStruct t in arrConfigValues) {
				if(t.sect == sect) { 
					arrRet.Add(t);
				}
			}
			return arrRet;
		}

		/// <summary>
		/// Writes one header line in brackets followed by one "name value" line for each entry of
		/// that section. Lines end with "\n" alone.
		/// </summary>
		public bool WriteOneSection(string name, string sect, bool append ) {
			try {
				StreamWriter objWriter = new StreamWriter( name, append );
				string s = "[" + sect + "]"+"\n";
				objWriter.Write(s);
				foreach(MyConfidStruct t in arrConfigValues) {
					if(t.sect == sect) {
						s = t.name + " " + t.val + "\n";
						objWriter.Write(s);
					}
				}
				objWriter.Close();
			}
			catch (System.Exception e) {
				string str;
				str= e.ToString();
				return false;
			}
			return true;
		} 
		
		/// <summary>
		/// Fills the Main section with default values and copies them into param_net; GetConf calls
		/// it when the file cannot be read.
		/// </summary>
		private void InitPar() {
			MyConfidStruct my = new MyConfidStruct();
			my.sect = "Main";
			my.name = "Port_Init";
			my.val = "1300";
			arrConfigValues.Add(my);

			my.name = "m_UpdateFolder";
			my.val = @"\\share.example\!Shared";
			arrConfigValues.Add(my);

			my.name = "m_WorkDir";
			my.val = @"C:\";
			arrConfigValues.Add(my);

			my.name = "m_ProjectName";
			my.val = "Proj1";
			arrConfigValues.Add(my);

			my.name = "m_NoNetwork";
			my.val = "false";
			arrConfigValues.Add(my);

			ConfToStruct();
		}

		/// <summary>
		/// Convert throws on a Port_Init value that is not a number or an m_NoNetwork value that is
		/// not true or false; nothing here catches that.
		/// </summary>
		public void ConfToStruct() {			// parameters from configurtion file to struct
			foreach(MyConfidStruct t in arrConfigValues) {
				if(t.name == "Port_Init") {
					param_net.Port_Init = Convert.ToInt32(t.val);
				}
				if(t.name == "m_UpdateFolder") param_net.m_UpdateFolder = t.val;
				if(t.name == "m_ProjectName") param_net.m_ProjectName = t.val;
				if(t.name == "m_WorkDir") param_net.m_WorkDir = t.val;

				if(t.name == "m_NoNetwork") param_net.m_NoNetwork = Convert.ToBoolean(t.val);				
			}	// end of loop over main parameters
		}

		/// <summary>
		/// Clears every loaded entry, so the written file will hold only these five Main entries.
		/// </summary>
		public void StructToConf() {						// parameters from struct to configurtion file
			MyConfidStruct mv = new MyConfidStruct();				// parameters from config file
			arrConfigValues.Clear();

			mv.sect="Main";
			mv.name="Port_Init";  mv.val=param_net.Port_Init.ToString();  arrConfigValues.Add(mv);
			mv.name="m_UpdateFolder";  mv.val=param_net.m_UpdateFolder;  arrConfigValues.Add(mv);
			mv.name="m_ProjectName";   mv.val=param_net.m_ProjectName;   arrConfigValues.Add(mv);
			mv.name="m_WorkDir";       mv.val=param_net.m_WorkDir;       arrConfigValues.Add(mv);
			mv.name="m_NoNetwork";     mv.val=param_net.m_NoNetwork.ToString();     arrConfigValues.Add(mv);
			
		}

		/// <summary>
		/// Returns the value of the first parameter named c_Limit, skipping FromBase jobs, or an
		/// empty string when none has it. Each job's par must be non-null and hold only FormParam2
		/// items.
		/// </summary>
		public String GetLimitFromParam(WorkData w) {
			string limit = "";
			ArrayList data = w.jobs;
			for(int i=0;i<data.Count;i++) {
				JobStru t = (JobStru)w.jobs[i];
				if(t.Name == "FromBase") continue;
				ArrayList p = t.par;
				for(int j=0;j<p.Count;j++) {
					FormParam2 cur = (FormParam2)p[j];
					if(cur.ParamName == "c_Limit") {
						limit = cur.ParamValue;
						return limit;
					}
				}
			}
			return limit;
			
		}

		/// <summary>
		/// A file that is missing or unreadable is replaced by the defaults, and they are saved.
		/// The method returns true in every case that does not throw.
		/// </summary>
		public bool GetConf() {                    // Read configuration file 
			string Path = System.IO.Path.GetDirectoryName(Application.ExecutablePath)+"\\"+Application.ProductName+".cfg"; 
			if(!getFromFile(Path)) {
				InitPar();				// если файла нет, то инициализируем демонстрационный пример
				writeToFile(Path);
			}
			ConfToStruct();

			return true;
		}

		/// <summary>
		/// Counts the set bits of the affinity mask, one processor each; val &amp;= val - 1 clears
		/// the lowest set bit, so a mask of 11 (binary 1011) takes three passes and gives 3.
		/// </summary>
		public int GetProcessorNumber() {
			IntPtr pa = Process.GetCurrentProcess().ProcessorAffinity;
			int val = pa.ToInt32();
			int ret = 0;
			while(val != 0) {
				ret++;
				val &= val - 1;
			}
			return ret;
		}

		/// <summary>
		/// Returns true even when writeToFile fails.
		/// </summary>
		public bool SetConf() {                    // Write configuration file
			string Path = System.IO.Path.GetDirectoryName(Application.ExecutablePath)+"\\"+Application.ProductName+".cfg"; 
			StructToConf();
			writeToFile(Path);
			return true;
		}


		/// <summary>
		/// Appends one line to the log, holding a lock on this control so that calls from several
		/// threads do not interleave. The log name is built once from the current time, with parts
		/// joined without padding, so every later message in the run goes to the same file. The
		/// file goes into the project folder when that folder exists, else into WorkDir.
		/// </summary>
		public void LogSave(string str) {
				lock (this) {
					if(WorkDir == "") {
						WorkDir = System.IO.Directory.GetCurrentDirectory() + "\\";
					}
					if(LogName == "") {
						DateTime dd=System.DateTime.Now;
						string StrDateTime = "_Log_"+dd.Month.ToString()+dd.Day.ToString()+dd.Year.ToString()+
							"__"+dd.Hour.ToString()+dd.Minute.ToString()+dd.Second.ToString();
						StrDateTime = StrDateTime.Replace('.', '_');
						LogName = StrDateTime.Replace(':', '_');
						LogName += ".txt";
					}
					
					string fullname="";
					if(ProjectName.Length > 0){
						fullname = WorkDir + "\\" + ProjectName + "\\" + LogName;
					} else {
						fullname = WorkDir + "\\" + LogName;
					}

					if(!System.IO.Directory.Exists(Path.GetDirectoryName(fullname))) {
						fullname = WorkDir + "\\" + LogName;
					}

					StreamWriter outfile=null;
					int tries=0;
					// Retries up to 100 times, which covers another writer briefly holding it; a
					// folder that does not exist or a file that cannot be written loses the message.
					while(outfile == null && tries<100) {
						tries++;
						try {
							outfile = new StreamWriter(fullname, true);
							outfile.WriteLine(str);
						}
						catch(Exception e) {
							string str1 = e.ToString();
						}
					}
					if(outfile != null) outfile.Close();
				}

		}

		/// <summary>
		/// Reads every line available on the connection and parses the first three characters as
		/// the reply code. Any failure, such as a short reply, gives 0, which no caller accepts.
		/// </summary>
		private int GetResponse(StreamReader stdIn)
		{
			try 
			{
				string  Response = string.Empty; 
				do 
				{
					Response += (stdIn.ReadLine() + "\r\n");
				}
				while ( stdIn.Peek() != -1 ); 
				return Convert.ToInt32( Response.Substring(0, 3) );
			} 
			catch (Exception ) 
			{ 
				return 0 ;
			}
		}

		/// <summary>
		/// Sends te as a plain-text message over SMTP on port 25 to the given server. Each command
		/// must get its expected reply: 220 on connect, 250 after HELO and MAIL FROM, 250 or 251
		/// after RCPT TO, 354 after DATA, 250 after the closing "." line and 221 after QUIT. Any
		/// other reply throws, the error is shown in a message box, and the connection is always
		/// closed.
		/// </summary>
		public void mail_out(string serv, string te){
			string subject="Error in ViewSpectr";
			string tName="operator";
			string tAddress="<operator@mail.example>";
			string fName="ViewSpectr";
			string fAddress="<support@mail.example>";
			string sServer=serv;
            string body;
			int   serverPort=25;
			StringBuilder sb = new StringBuilder();  
			sb.AppendFormat("Subject:{0}", subject);        // set header information
			sb.AppendFormat(Environment.NewLine);
			sb.AppendFormat("To: {0}{1}", tName, tAddress);
			sb.AppendFormat(Environment.NewLine);
			sb.AppendFormat("From: {0}{1}", fName, fAddress);
			sb.AppendFormat(Environment.NewLine);
			sb.AppendFormat("Date: {0}", DateTime.Now.ToString("ddd d MMM yyyy H:m:s zz00"));
			sb.AppendFormat(Environment.NewLine);
			sb.AppendFormat("Content-Type: text/plain");
			sb.AppendFormat(Environment.NewLine);
			sb.AppendFormat("X-Mailer: C# Mailer Example(http://www.aspemporium.com/)");
			sb.AppendFormat(Environment.NewLine);
			sb.AppendFormat(Environment.NewLine);				// a blank line ends the headers
			sb.Append(te);   						                // append client message
			sb.AppendFormat(Environment.NewLine);
			body = sb.ToString();
			TcpClient tcpc = null;

			try {
				tcpc = new TcpClient(sServer, serverPort);
			    NetworkStream ns = tcpc.GetStream(); 
				StreamReader stdIn = new StreamReader(ns);
				StreamWriter stdOut = new StreamWriter(ns);
				stdOut.NewLine = "\r\n";	// SMTP ends every line with CR LF
				int iResponse = GetResponse(stdIn);
				if ( iResponse != 220 ) 
					throw new Exception("no smtp server or server not ready");
				string sHereIAm = "HELO "  + Dns.GetHostName();
				stdOut.WriteLine(sHereIAm); 
				stdOut.Flush();
				iResponse = GetResponse(stdIn);
				if ( iResponse != 250 )
					throw new  Exception ("hello fails. code=" + iResponse);

				// specify who message is from 
				stdOut.WriteLine("MAIL FROM:" + fAddress); 
				stdOut.Flush();
				iResponse = GetResponse(stdIn);
				if ( iResponse != 250 ) 
					throw new Exception ("from fails. code=" + iResponse);
				// specify who message is to
				stdOut.WriteLine("RCPT TO:" + tAddress); 
				stdOut.Flush();
				iResponse = GetResponse(stdIn);

				switch( iResponse) 
				{
					case 250:
					case 251:
						break;
					default :
						throw new Exception ("To mail fails. code=" + iResponse);
				}
				// ready to send email data
				stdOut.WriteLine("DATA"); 
				stdOut.Flush();
				iResponse = GetResponse(stdIn);
				if ( iResponse != 354 ) 
					throw new Exception ("data command not accepted. code=" + iResponse);

				// send headers
				stdOut.WriteLine(body);
				stdOut.Flush();
                // end the email data
				stdOut.WriteLine("."); 
				stdOut.Flush();
				iResponse = GetResponse(stdIn);

				if ( iResponse != 250 ) 
					throw new Exception ("email not accepted. code=" + iResponse);
				// quit
				stdOut.WriteLine("QUIT"); 
				stdOut.Flush();
				iResponse = GetResponse(stdIn);
				if ( iResponse != 221 ) 
					throw new Exception ("email not accepted. code=" + iResponse);
			}
			catch(Exception e){
				System.Windows.Forms.MessageBox.Show("Error mail" + e.ToString() );
			}
			finally {
				if ( tcpc != null ) 
					tcpc.Close();
				tcpc=null;
			}
		}

		#region Clean up any resources being used.
		/// <summary>
		/// Disposes the designer's component container when called from Dispose rather than from a
		/// finalizer.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Component Designer generated code
		// Required method for Designer support - do not modify 
		// the contents of this method with the code editor.
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Places one grid with three text columns, for section, name and value, on the control.
		/// </summary>
		private void InitializeComponent() {
			this.dataGridView1 = new System.Windows.Forms.DataGridView();
			this.Section = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.fName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.StrValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
			this.SuspendLayout();
			// 
			// dataGridView1
			// 
			this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Section,
            this.fName,
            this.StrValue});
			this.dataGridView1.Location = new System.Drawing.Point(3, 3);
			this.dataGridView1.Name = "dataGridView1";
			this.dataGridView1.Size = new System.Drawing.Size(643, 333);
			this.dataGridView1.TabIndex = 0;
			// 
			// Section
			// 
			this.Section.HeaderText = "Section";
			this.Section.Name = "Section";
			// 
			// fName
			// 
			this.fName.HeaderText = "name";
			this.fName.Name = "fName";
			// 
			// StrValue
			// 
			this.StrValue.HeaderText = "Value";
			this.StrValue.Name = "StrValue";
			this.StrValue.Width = 400;
			// 
			// MyConfid
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.dataGridView1);
			this.Name = "MyConfid";
			this.Size = new System.Drawing.Size(646, 339);
			((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
