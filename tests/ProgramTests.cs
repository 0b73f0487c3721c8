/*
 * End-to-end xUnit tests of Cleanerr.exe. Each test adjusts the served map, calls Run, and then
 * checks the flags Run reads back from the program's domain, together with files in the build copy
 * or the temp folder. Run starts a local HTTP server that answers from served and returns 404 for
 * any other path. Watch drives the program's windows from inside its domain.
 */
using Microsoft.CSharp;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Cleanerr.Tests
{
    // Runs the program's own Main in an AppDomain of its own, from a copy of the build in a folder
    // of its own, started from another folder, against a server on this machine.
    public class ProgramTests
    {
        private readonly Dictionary<string, byte[]> served = new Dictionary<string, byte[]>();
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own GUID-named copy of
        /// the build.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        private bool mainWindow;
        private string status;
        private bool endedByItself;

        public ProgramTests()
        {
            served["/generate_204"] = new byte[0];
            served["/versioncleanerr.txt"] = Encoding.ASCII.GetBytes("1151\r\n");
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            // The program then starts with a working directory other than its build folder. The
            // relative new.exe and started files of the update test land here.
            Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(folder, "elsewhere")).FullName);
        }

        [Fact]
        public void NormalStartOpensTheMainWindowAndDeletesTheOldBuild()
        {
            File.WriteAllText(Path.Combine(folder, "oldCleanerr.exe"), "old build");
            Run();
            Assert.True(mainWindow);
            Assert.True(endedByItself);
            Assert.False(File.Exists(Path.Combine(folder, "oldCleanerr.exe")));
        }

        [Theory]
        [InlineData("/generate_204", "No internet connection")]
        [InlineData("/versioncleanerr.txt", "Could not connect")]
        public void StartWithoutAnAnswerSaysSoAndOpensNoMainWindow(string missing, string shown)
        {
            // Removing a path makes Serve answer 404 for it.
            served.Remove(missing);
            Run();
            Assert.Equal(shown, status);
            Assert.False(mainWindow);
        }

        [Fact]
        public void SecondInstanceEndsWithoutTheMainWindow()
        {
            using (ManualResetEvent held = new ManualResetEvent(false))
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                // The named mutex is held on a separate thread because a mutex can only be
                // released by the thread that owns it. The held event makes sure the mutex is
                // owned before Run starts, and done keeps it owned until Run returns.
                Thread first = new Thread(() =>
                {
                    using (Mutex mutex = new Mutex(true, "Cleanerr"))
                    {
                        held.Set();
                        done.WaitOne();
                        mutex.ReleaseMutex();
                    }
                });
                first.Start();
                held.WaitOne();
                Run();
                done.Set();
                first.Join();
            }
            Assert.False(mainWindow);
            Assert.True(endedByItself);
        }

        [Fact]
        public void UpdateSwapsInTheNewBuildAndStartsIt()
        {
            CompilerParameters parameters = new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.GetFullPath("new.exe") };
            new CSharpCodeProvider().CompileAssemblyFromSource(parameters, "class Program { static void Main() { System.IO.File.WriteAllText(\"started\", \"\"); } }");
            served["/Cleanerr.exe"] = File.ReadAllBytes("new.exe");
            // A version text different from the one served by default.
            served["/versioncleanerr.txt"] = Encoding.ASCII.GetBytes("1152");
            Run();
            Assert.True(endedByItself);
            Assert.Equal(served["/Cleanerr.exe"], File.ReadAllBytes(Path.Combine(folder, "Cleanerr.exe")));
            // The build being replaced must survive as oldCleanerr.exe, byte for byte equal to the
            // build the tests were copied from.
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cleanerr.exe")), File.ReadAllBytes(Path.Combine(folder, "oldCleanerr.exe")));
            // Polls for up to 10000 ms for the file written by the newly started build.
            Assert.True(SpinWait.SpinUntil(() => File.Exists("started"), 10000));
        }

        [Fact]
        public void MinimizedStartEmptiesTheTempFolderAndEnds()
        {
            string temp = Path.GetTempPath();
            // The test stops here, before creating or deleting anything, when the temp path is
            // /tmp.
            Assert.NotEqual("/tmp", temp.TrimEnd('/'));
            File.WriteAllText(Path.Combine(temp, "a.tmp"), "");
            Directory.CreateDirectory(Path.Combine(temp, "folder"));
            File.WriteAllText(Path.Combine(temp, "folder", "b.tmp"), "");
            Run("/StartMinimized");
            Assert.True(endedByItself);
            Assert.False(File.Exists(Path.Combine(temp, "a.tmp")));
            Assert.False(Directory.Exists(Path.Combine(temp, "folder")));
        }

        private void Run(params string[] args)
        {
            HttpListener server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:8151/");
            server.Start();
            new Thread(() => Serve(server)) { IsBackground = true }.Start();
            // The domain runs from the build copy and reads the test assembly's config file.
            AppDomainSetup setup = new AppDomainSetup { ApplicationBase = folder, ConfigurationFile = Path.Combine(folder, "Cleanerr.Tests.dll.config") };
            AppDomain domain = AppDomain.CreateDomain("Cleanerr", null, setup);
            Thread program = new Thread(() =>
            {
                // Watch runs first on this STA thread inside the new domain. Its Windows Forms
                // timer then ticks on the message loop that the program's Main starts on this same
                // thread.
                domain.DoCallBack(Watch);
                domain.ExecuteAssembly(Path.Combine(folder, "Cleanerr.exe"), args);
            });
            program.SetApartmentState(ApartmentState.STA);
            program.Start();
            program.Join();
            // These values are read before Unload, because the domain's data is lost after it.
            mainWindow = domain.GetData("mainWindow") != null;
            status = (string)domain.GetData("status");
            // timedOut is set only by Watch's 20-second limit, so null means the program's loop
            // ended within the limit.
            endedByItself = domain.GetData("timedOut") == null;
            AppDomain.Unload(domain);
            server.Close();
        }

        private void Serve(HttpListener server)
        {
            try
            {
                // The loop ends only through the caught HttpListenerException. The thread is a
                // background thread, so it never keeps the test process alive.
                while (true)
                {
                    HttpListenerContext context = server.GetContext();
                    byte[] body;
                    if (served.TryGetValue(context.Request.Url.AbsolutePath, out body))
                    {
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                    context.Response.Close();
                }
            }
            catch (HttpListenerException)
            {
            }
        }

        // Runs in the program's domain: clicks OK on each message box, notes what the program shows,
        // closes the main window, and ends the program when it runs past the time.
        private static void Watch()
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                // Copying the list first avoids changing OpenForms while iterating it, because
                // closing a form removes it from that collection.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form.Name == "StartupForm")
                    {
                        // Looked up by control name and overwritten on each tick, so the last text
                        // seen is kept.
                        AppDomain.CurrentDomain.SetData("status", form.Controls["updatestatus"].Text);
                    }
                    if (form.Name == "MainForm" && form.Visible)
                    {
                        AppDomain.CurrentDomain.SetData("mainWindow", true);
                        form.Close();
                    }
                    // Clicks every button titled OK on an open form.
                    foreach (Button ok in form.Controls.OfType<Button>().Where(button => button.Text == "OK"))
                    {
                        ok.PerformClick();
                    }
                }
                // After 20 seconds the loop is ended by force, and the recorded flag makes
                // endedByItself false.
                if (DateTime.Now > end)
                {
                    AppDomain.CurrentDomain.SetData("timedOut", true);
                    Application.Exit();
                }
            };
            timer.Start();
        }
    }
}
