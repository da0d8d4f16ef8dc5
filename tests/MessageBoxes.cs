using System;
using System.Collections;
using System.Windows.Forms;

namespace Tests
{
    // Closes the message boxes that the code under test shows on this thread and keeps their titles.
    class MessageBoxes : IDisposable
    {
        public ArrayList Texts = new ArrayList();
        Timer timer = new Timer();

        public MessageBoxes()
        {
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form f in new ArrayList(Application.OpenForms))
                {
                    if (!f.GetType().Name.Contains("MessageBox")) continue;
                    Texts.Add(f.Text);
                    f.Close();
                }
            };
            timer.Start();
        }

        public void Dispose() { timer.Dispose(); }
    }
}
