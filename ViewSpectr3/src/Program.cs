using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;

namespace ViewSpectr3
{
	static class Program
	{
		[STAThread]
		static void Main() {
			Application.EnableVisualStyles();
			// An unhandled exception on the UI thread is reported through the error dialog.
			Application.ThreadException+=delegate(object sender,ThreadExceptionEventArgs e) {
				new Err_Send(e.Exception.ToString());
			};
			Settings2 sett=new Settings2();
			sett.LoadParam();
			Hashtable hs=sett.hs;
			sett.Init2(ref hs);
			sett.ShowDialog();
		}
	}
}
