/*
 * Shows a modal dialog with an error message and a few machine details, and on OK mails the text
 * through SMTP. The parameterless constructor builds the controls, sets the subject from the
 * executable's name, and picks the server, sender and recipient by whether any local IP address
 * contains a fixed prefix. The string constructor then fills the text box through Init2 and blocks
 * in ShowDialog. but_OK_Click reads the fields set in the constructor and passes them to Email1.
 * Send and lookup errors are shown in message boxes and never rethrown.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Net.Mail;

namespace ViewSpectr3
{
    public class Err_Send : Form
    {
        private System.Windows.Forms.RichTextBox txt_Box;
        private System.Windows.Forms.Button but_OK;
        private System.Windows.Forms.Button but_Cancel;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private System.ComponentModel.IContainer components = null;
        
        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Err_Send));
            this.txt_Box = new System.Windows.Forms.RichTextBox();
            this.but_OK = new System.Windows.Forms.Button();
            this.but_Cancel = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // txt_Box
            // 
            this.txt_Box.AccessibleDescription = null;
            this.txt_Box.AccessibleName = null;
            resources.ApplyResources(this.txt_Box, "txt_Box");
            this.txt_Box.BackgroundImage = null;
            this.txt_Box.Font = null;
            this.txt_Box.Name = "txt_Box";
            // 
            // but_OK
            // 
            this.but_OK.AccessibleDescription = null;
            this.but_OK.AccessibleName = null;
            resources.ApplyResources(this.but_OK, "but_OK");
            this.but_OK.BackColor = System.Drawing.Color.Lime;
            this.but_OK.BackgroundImage = null;
            this.but_OK.Font = null;
            this.but_OK.Name = "but_OK";
            this.but_OK.UseVisualStyleBackColor = false;
            this.but_OK.Click += new System.EventHandler(this.but_OK_Click);
            // 
            // but_Cancel
            // 
            this.but_Cancel.AccessibleDescription = null;
            this.but_Cancel.AccessibleName = null;
            resources.ApplyResources(this.but_Cancel, "but_Cancel");
            this.but_Cancel.BackColor = System.Drawing.Color.Yellow;
            this.but_Cancel.BackgroundImage = null;
            this.but_Cancel.Font = null;
            this.but_Cancel.Name = "but_Cancel";
            this.but_Cancel.UseVisualStyleBackColor = false;
            this.but_Cancel.Click += new System.EventHandler(this.but_Cancel_Click);
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Font = null;
            this.label1.Name = "label1";
            // 
            // Err_Send
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.but_Cancel);
            this.Controls.Add(this.but_OK);
            this.Controls.Add(this.txt_Box);
            this.Font = null;
            this.Icon = null;
            this.Name = "Err_Send";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        // конструктор
        public Err_Send()
        {
            InitializeComponent();
            
            // Field initializers run before this body, so the values set here replace their empty
            // defaults. For example, an executable named App.exe gives "Message from App".
            subj1 = "Message from " + Path.GetFileNameWithoutExtension(Application.ExecutablePath);
            
            // внутренняя сеть или нет
            if (IsTELRETIX())
            {
                serv1 = "mail.inhouse.example";
                from1 = "reports@inhouse.example";
                to1 = "reports@inhouse.example";
                user1 = "";
                pass1 = "";
            }
            else
            {
                serv1 = "mail.vendor.example";
                from1 = "support@vendor.example";
                to1 = "processing@vendor.example";
                user1 = "";
                pass1 = "";
            }
        }
        
        // конструктор
        public Err_Send(string mess) : this()
        {
            Init2(mess);
            // The constructor returns only after the dialog closes, so the caller gets a form that
            // is already closed.
            ShowDialog();
        }
        
        // поля
        string serv1 = "";
        string from1 = "";
        string to1 = "";
        string subj1 = "";
        string user1 = "";
        string pass1 = "";
        
        // Инициализация
        public void Init2(string s)
        {
            // The machine details are appended to the message. The user can still edit the box,
            // because the body is read from txt_Box.Text only when OK is clicked.
            txt_Box.Text = s + GetCompInfo();
        }
        
        // OK
        void but_OK_Click(object sender, EventArgs e)
        {
            Email1(serv1, from1,to1, txt_Box.Text, subj1, user1, pass1);
            // The form is closed after the send attempt, whether the send succeeded or not.
            this.Close();
        }
        
        // Cancel
        void but_Cancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        
        string GetCompInfo()
        {
            string vers = Environment.OSVersion.VersionString;
            string name = Environment.MachineName;
            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.CurrentCulture;
            string lang = ci.EnglishName;
            
            // Two newlines separate the message from three lines holding the machine name, the OS
            // version string and the culture's English name, such as "Russian (Russia)".
            return string.Format("\n\n{0}\n{1}\n{2}", name, vers, lang);
        }
        
        
        // Отправка сообщения
        public void Email1(string serv1, string from1, string to1, string body1, string subj1, string user1, string pass1)
        {
            try
            {
                // устанавливаем объект, через который мы будем отправлять мыло
                using (SmtpClient objSmtp = new SmtpClient(serv1))
                {
                    objSmtp.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                    // Credentials are attached only when a password is present; otherwise the
                    // client sends without setting any.
                    if (pass1.Length > 0)
                    {
                        objSmtp.Credentials = new System.Net.NetworkCredential(user1, pass1);
                    }
                    objSmtp.Send(from1, to1, subj1, body1);
                }
            }
            catch (Exception ex)
            {
                // Any failure, from connecting through sending, ends here, and the caller
                // continues as if the send had finished.
                MessageBox.Show(ex.ToString());
            }
        }
        
        bool IsTELRETIX()
        {
            try
            {
                string ip = "";
                var str = System.Net.Dns.GetHostName();
                var iphostentry = System.Net.Dns.GetHostEntry(str);
                System.Net.IPAddress[] address = iphostentry.AddressList;
                // Addresses are compared as text in list order, so IPv6 entries are checked too,
                // and the first match returns true.
                for (int i = 0; i < address.Length; i++)
                {
                    ip = address[i].ToString();
                    if (ip.Contains("203.0.113")) return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // If DNS resolution fails, the method returns false, so the constructor falls back
                // to the second set of mail settings.
                MessageBox.Show(ex.ToString());
                return false;
            }
        }
        
    }
}
