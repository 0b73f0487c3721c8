/*
 * Runs the startup splash that checks for updates and then opens the main program. The Load
 * handler enforces a single instance through a named mutex and starts a chain of one-shot timers,
 * where each tick handler stops its own timer and starts the next. The chain checks connectivity,
 * compares the server's version text with the built-in number, and then either downloads and
 * launches a replacement executable or removes the leftover backup and opens the main or
 * automation form. The shared fields path and startMinimized are set before the chain starts, and
 * later handlers read them.
 */
using Bunifu.Framework.UI;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;

namespace Cleanerr
{
    public class StartupForm : Form
    {
        /// <summary>
        /// Named system-wide mutex, created when the class is first used; the Load handler tests it
        /// to detect another running copy.
        /// </summary>
        private static Mutex singleton = new Mutex(true, "Cleanerr");
        private int value;
        private string oldexepath;
        private string path;
        private int version2;
        private int loadform;
        /// <summary>
        /// Build number of this executable, compared as text with the server's version string.
        /// </summary>
        int version = 1151;
        private bool readytoload;
        private bool uptodate;
        /// <summary>
        /// Set by MinimizeApp; Update3_Tick reads it to choose between the interactive path
        /// (timer1) and the background clean path (timer2).
        /// </summary>
        public bool startMinimized;
        private System.ComponentModel.IContainer components;
        private Bunifu.Framework.UI.BunifuElipse bunifuElipse1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label updatestatus;
        private System.Windows.Forms.Timer timer1;
        /// <summary>
        /// update, update2 and update3 get no Interval in InitializeComponent, so they fire at the
        /// Windows Forms default of 100 ms once started.
        /// </summary>
        private System.Windows.Forms.Timer update;
        private System.Windows.Forms.Timer update2;
        private System.Windows.Forms.Timer update3;
        private System.Windows.Forms.Timer Checkupdate;
        private System.Windows.Forms.Timer timer2;

        public StartupForm(string parameter)
        {
            // Controls and timers must exist before MinimizeApp changes the window and before any
            // handler is attached.
            InitializeComponent();
            MinimizeApp(parameter);
            Load += StartupForm_Load;
            if(startMinimized == true)
            {
                Hide();
            }
        } 
        public void MinimizeApp(string parameter)
        {
            MessageBox.Show("Parameter: " + parameter);
            // Only an exact, case-sensitive match starts the form hidden; any other value,
            // including null, leaves it visible.
            if(parameter == "/StartMinimized")
            {
                WindowState = FormWindowState.Minimized;
                Hide();
                startMinimized = true;
            }   
        }
        private void StartupForm_Load(object sender, EventArgs e)
        {
            // Directory of the running executable; every update file path below is built from it.
            path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            CenterToScreen();
            string processName = Process.GetCurrentProcess().ProcessName;
            // With a zero timeout, the wait returns false at once if another process owns the
            // mutex.
            if (!singleton.WaitOne(TimeSpan.Zero, exitContext: true))
            {
                MessageBox.Show("There is already another instance running!");
                System.Windows.Forms.Application.Exit();
            }
            // Starts the check chain 500 ms later: Checkupdate, then update, then update2 or
            // update3.
            Checkupdate.Start();
        }
        private void Label1_Click(object sender, EventArgs e)
        {
        }
        private void Timer1_Tick(object sender, EventArgs e)
        {
            timer1.Stop();
            MessageBox.Show("timer1");
            MainForm mainForm = new MainForm();
            Hide();
            mainForm.Show();
        }
        private void Update_Tick(object sender, EventArgs e)
        {
            // The response body is taken as the latest version number, and the no-cache header
            // asks for a fresh copy.
            WebRequest webRequest = WebRequest.Create(ConfigurationManager.AppSettings["VersionUrl"]);
            webRequest.Headers.Add(HttpRequestHeader.CacheControl, "no-cache");
            WebResponse webResponse;
            try
            {
                webResponse = webRequest.GetResponse();
            }
            catch (WebException)
            {
                // On a failed request the chain ends here, because no further timer is started.
                update.Stop();
                updatestatus.Text = "Could not connect";
                return;
            }
            using (WebResponse response = webResponse)
            {
                using (Stream stream = response.GetResponseStream())
                {
                    using (StreamReader streamReader = new StreamReader(stream))
                    {
                        string latestVersion = streamReader.ReadToEnd();
                        // Any difference counts as an update, whether the server's number is newer
                        // or older. For example, "1152\n" trims to "1152" and starts update2,
                        // while "1151\r\n" trims to "1151" and starts update3.
                        if (version.ToString() != latestVersion.Trim())
                        {
                            updatestatus.Text = "Starting update";
                            update2.Start();
                            update.Stop();
                        }
                        else
                        {
                            uptodate = true;
                            update.Stop();
                            MessageBox.Show("update");
                            update3.Start();
                        }
                    }
                }
            }
        }
        private void Update2_Tick(object sender, EventArgs e)
        {
            updatestatus.Text = "Downloading update";
            update2.Stop();
            MessageBox.Show("update2");
            // Text file that names a previous executable; only its last line is kept, so with two
            // lines the second wins.
            string text = @"C:\Users\Public\Documents\CleanerrPath.txt";
            if (File.Exists(text))
            {
                using (StreamReader streamReader = File.OpenText(text))
                {
                    string text2 = "";
                    while ((text2 = streamReader.ReadLine()) != null)
                    {
                        oldexepath = text2;
                    }
                    streamReader.Close();
                }
            }
            // If the file was absent, oldexepath is null and File.Exists returns false. The old
            // file and its note are deleted only when the old file sits in this program's own
            // directory, compared without case.
            if (File.Exists(oldexepath) && string.Equals(Path.GetDirectoryName(Path.GetFullPath(oldexepath)), path, StringComparison.OrdinalIgnoreCase))
            {
                File.Delete(oldexepath);
                File.Delete(text);
            }
            string text3 = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            char[] array = new char[8];
            Random random = new Random();
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = text3[random.Next(text3.Length)];
            }
            new string(array);
            string text4 = "Cleanerr";
            string exePath = path + "/" + text4 + ".exe";
            string oldBuildPath = path + "/oldCleanerr.exe";
            // The current Cleanerr.exe is renamed to oldCleanerr.exe so the download can take its
            // name and a failure can restore it.
            bool hadBuild = File.Exists(exePath);
            if (hadBuild)
            {
                File.Delete(oldBuildPath);
                File.Move(exePath, oldBuildPath);
            }
            WebClient webClient = new WebClient();
            webClient.DownloadProgressChanged += myWebClient_DownloadProgressChanged;
            try
            {
                webClient.DownloadFile(ConfigurationManager.AppSettings["DownloadUrl"], exePath);
            }
            catch (WebException)
            {
                webClient.Dispose();
                // Removes any partial download and puts the saved copy back, leaving the install
                // as it was.
                File.Delete(exePath);
                if (hadBuild)
                {
                    File.Move(oldBuildPath, exePath);
                }
                updatestatus.Text = "Could not connect";
                return;
            }
            // Integer division truncates, so 5,767,168 bytes gives 5 MB and anything under 1 MiB
            // gives 0; a missing header converts to 0.
            long updateSizeMB = Convert.ToInt64(webClient.ResponseHeaders["Content-Length"]) / 1024L / 1024L;
            webClient.Dispose();
            updatestatus.Text = "Downloading update Update size: " + updateSizeMB + " MB";
            // Launches the freshly downloaded executable, then exits this one.
            Process.Start(exePath);
            System.Windows.Forms.Application.Exit();
        }
        private void Update3_Tick(object sender, EventArgs e)
        {
            update3.Stop();
            MessageBox.Show("update3");
            FileInfo fileInfo = new FileInfo(Process.GetCurrentProcess().MainModule.FileName);
            DriveInfo driveInfo = new DriveInfo(fileInfo.Directory.Root.Name);
            // Clears the backup left by an earlier update once the version matches.
            string oldBuildPath = path + "/oldCleanerr.exe";
            if (File.Exists(oldBuildPath))
            {
                File.Delete(oldBuildPath);
            }            
            if(startMinimized == false)
            {
                timer1.Start();
            }
            else
            {
                timer2.Start();
            }
        }
        private void myWebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
        }
        private void Checkupdate_Tick(object sender, EventArgs e)
        {
            // Stopped first so this check runs only once.
            Checkupdate.Stop();
            MessageBox.Show("Checkupdate");
            bool flag = false;
            updatestatus.Text = "Checking internet connection...";
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    // Opening and at once closing the stream is enough to prove the host can be
                    // reached.
                    using (webClient.OpenRead(ConfigurationManager.AppSettings["ConnectionCheckUrl"]))
                    {
                        flag = true;
                    }
                }
            }
            catch
            {
                flag = false;
            }
            if (flag)
            {
                updatestatus.Text = "Checking for updates...";
            }
            if (flag == true)
            {
                WebRequest webRequest = WebRequest.Create(ConfigurationManager.AppSettings["VersionUrl"]);
                webRequest.Headers.Add(HttpRequestHeader.CacheControl, "no-cache");
                HttpWebResponse httpWebResponse;
                try
                {
                    httpWebResponse = (HttpWebResponse)webRequest.GetResponse();
                }
                catch (WebException ex)
                {
                    // An HTTP error still carries a response, so its status can be checked; with
                    // no response at all, the value is null.
                    httpWebResponse = ex.Response as HttpWebResponse;
                }
                // Only a 200 reply continues to Update_Tick; anything else ends the chain with a
                // message.
                bool flag3 = httpWebResponse == null || httpWebResponse.StatusCode != HttpStatusCode.OK;
                httpWebResponse?.Close();
                if (flag3)
                {
                    updatestatus.Text = "Could not connect";
                }
                else
                {
                    update.Start();
                }
            }
            else
            {
                updatestatus.Text = "No internet connection";
                return;
            }
        }
        private void Timer2_Tick(object sender, EventArgs e)
        {
            timer2.Stop();
            MessageBox.Show("timer2");
            MainForm mainForm = new MainForm();
            Hide();
            mainForm.Show();
            // The main form is created and shown, then exit is called on it, before the automation
            // form runs StartupClean.
            mainForm.exit();
            Automationform automationform = new Automationform();
            automationform.StartupClean();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Sets the splash layout and timer intervals: Checkupdate 500 ms, timer1 and timer2 1000
        /// ms, and the three update timers left at their default.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartupForm));
            this.bunifuElipse1 = new Bunifu.Framework.UI.BunifuElipse(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.updatestatus = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.update = new System.Windows.Forms.Timer(this.components);
            this.update2 = new System.Windows.Forms.Timer(this.components);
            this.update3 = new System.Windows.Forms.Timer(this.components);
            this.Checkupdate = new System.Windows.Forms.Timer(this.components);
            this.timer2 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // bunifuElipse1
            // 
            this.bunifuElipse1.ElipseRadius = 5;
            this.bunifuElipse1.TargetControl = this;
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Font = new System.Drawing.Font("Doppio One", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(291, 152);
            this.label1.TabIndex = 0;
            this.label1.Text = "Cleanerr";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.label1.Click += new System.EventHandler(this.Label1_Click);
            // 
            // updatestatus
            // 
            this.updatestatus.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.updatestatus.ForeColor = System.Drawing.Color.White;
            this.updatestatus.Location = new System.Drawing.Point(0, 119);
            this.updatestatus.Name = "updatestatus";
            this.updatestatus.Size = new System.Drawing.Size(291, 31);
            this.updatestatus.TabIndex = 1;
            this.updatestatus.Text = "Checking for updates...";
            this.updatestatus.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.Timer1_Tick);
            // 
            // update
            // 
            this.update.Tick += new System.EventHandler(this.Update_Tick);
            // 
            // update2
            // 
            this.update2.Tick += new System.EventHandler(this.Update2_Tick);
            // 
            // update3
            // 
            this.update3.Tick += new System.EventHandler(this.Update3_Tick);
            // 
            // Checkupdate
            // 
            this.Checkupdate.Interval = 500;
            this.Checkupdate.Tick += new System.EventHandler(this.Checkupdate_Tick);
            // 
            // timer2
            // 
            this.timer2.Interval = 1000;
            this.timer2.Tick += new System.EventHandler(this.Timer2_Tick);
            // 
            // StartupForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(26)))), ((int)(((byte)(24)))), ((int)(((byte)(37)))));
            this.ClientSize = new System.Drawing.Size(291, 152);
            this.Controls.Add(this.updatestatus);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "StartupForm";
            this.Text = "CleanerrUpdater";
            this.ResumeLayout(false);
        }
    }
}
