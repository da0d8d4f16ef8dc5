using System;
using System.Collections;
using System.IO;

namespace ViewSpectr3
{
	/// <summary>
	/// Languages of the interface: one subfolder of the Help folder a language, named like
	/// the c_interf items (en-US, ru-RU).
	/// </summary>
	public class Lang3
	{
		public ArrayList GetLangs(string helpFolder) {
			ArrayList langs=new ArrayList();
			if(!Directory.Exists(helpFolder)) return langs;
			foreach(string d in Directory.GetDirectories(helpFolder)) {
				langs.Add(Path.GetFileName(d));
			}
			langs.Sort();
			return langs;
		}
	}
}
