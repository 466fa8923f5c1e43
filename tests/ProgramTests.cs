using LiteDB;
using OutputManagerWinForms;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // The built program, started as a user starts it, with HOME (registry, errors.db) in a folder of its own.
    class Run : IDisposable
    {
        private readonly Process process;
        /// <summary>
        /// Filled from the output reader's thread, so every access locks it.
        /// </summary>
        private readonly List<string> lines = new List<string>();

        public Run(string home, string args)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OutputManagerWinForms.exe") + " " + args);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.EnvironmentVariables["HOME"] = home;
            process = Process.Start(info);
            // Reading starts only after the handler is attached, so no line is lost.
            process.OutputDataReceived += (sender, e) => { lock (lines) { if (e.Data != null) lines.Add(e.Data); } };
            process.BeginOutputReadLine();
        }

        public int Count(string text)
        {
            lock (lines) { return lines.Count(line => line.Contains(text)); }
        }

        public void WaitFor(string text)
        {
            // Polls every 100 ms for up to 300 rounds, about 30 s, before failing.
            for (int i = 0; i < 300 && Count(text) == 0; i++) Thread.Sleep(100);
            Assert.True(Count(text) > 0, "nicht ausgegeben: " + text);
        }

        public bool Exited()
        {
            return process.WaitForExit(30000);
        }

        public void Dispose()
        {
            // A run left alive would take the arguments of later starts as the first instance.
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
        }
    }

    // The server at the -u URL, taking error reports.
    class Server : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly string Url;

        public Server(string url = null)
        {
            if (url == null)
            {
                // Port 0 lets the system pick a free port, which is then released so HttpListener
                // can bind it.
                TcpListener free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                url = "http://127.0.0.1:" + ((IPEndPoint) free.LocalEndpoint).Port;
                free.Stop();
            }
            Url = url;
            listener.Prefixes.Add(url + "/");
            listener.Start();
        }

        public string NextReport()
        {
            var request = listener.GetContextAsync();
            Assert.True(request.Wait(30000), "kein Fehlerbericht");
            HttpListenerContext context = request.Result;
            // The program adds /driver/api/v1 to the -u URL to form its apiUrl, then /error for
            // reports.
            Assert.Equal("/driver/api/v1/error", context.Request.Url.AbsolutePath);
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            // Closing the response answers the upload, so the program's request completes.
            context.Response.Close();
            return body;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    public class ProgramTests
    {
        private static string NewHome()
        {
            string home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(home);
            return home;
        }

        private static BsonDocument StoredReport(string home)
        {
            using (LiteDatabase db = new LiteDatabase(Path.Combine(home, ".local/share/bfprint/errors.db")))
            {
                // Single fails unless exactly one report is stored.
                return db.GetCollection("errors").FindAll().Single();
            }
        }

        [Fact]
        public void StartWithoutUrlLoadsTheLastOne()
        {
            string home = NewHome();
            using (Run run = new Run(home, "-u http://127.0.0.1:1 -m print -j 42"))
            {
                run.WaitFor("Load http://127.0.0.1:1");
                run.WaitFor("var apiUrl = \"http://127.0.0.1:1/driver/api/v1\";");
            }
            // Without -u, this start must reuse the URL kept from the earlier run under the same
            // HOME.
            using (Run run = new Run(home, "-m print"))
            {
                run.WaitFor("Load http://127.0.0.1:1");
            }
        }

        [Fact]
        public void PrintJobGoesToPageOnceAndSecondStartsHandOnTheirModes()
        {
            string home = NewHome();
            using (Run first = new Run(home, "-u http://127.0.0.1:1 -m print -j 42"))
            {
                first.WaitFor("appMode = 'Printing'");
                // Each of these starts finds the first one running, hands over its arguments and
                // must exit within 30 s.
                foreach (string args in new[] { "-m error -j 44 -i 3 -e \"Papier 'klemmt'\" --error_function drucken", "-m reset", "--restart 7", "-m print -j 43" })
                {
                    using (Run second = new Run(home, args))
                    {
                        Assert.True(second.Exited(), args);
                    }
                }
                first.WaitFor("pushError(3, \"Papier \\u0027klemmt\\u0027\", \"drucken\", 44);");
                first.WaitFor("Error Report gesendet");
                Assert.Equal(44, StoredReport(home)["jobId"].AsInt32);
                first.WaitFor("reInit();");
                first.WaitFor("askForRestart(7);");
                first.WaitFor("queueNewJob(43);");
                // The first start's job 42 must reach the page exactly once.
                Assert.Equal(1, first.Count("queueNewJob(42);"));
            }
        }

        /// <summary>
        /// No -m gives ListOnly; neither mode carries a job, so no job is queued.
        /// </summary>
        [Theory]
        [InlineData("-m pw", "SetPassword")]
        [InlineData("", "ListOnly")]
        public void ModeWithoutJobReachesPage(string mode, string appMode)
        {
            using (Run run = new Run(NewHome(), "-u http://127.0.0.1:1 " + mode))
            {
                run.WaitFor("var appMode = '" + appMode + "';");
                Assert.Equal(0, run.Count("queueNewJob"));
            }
        }

        [Fact]
        public void ErrorReportReachesServer()
        {
            using (Server server = new Server())
            using (Run run = new Run(NewHome(), "-u " + server.Url + " -m error -i 3 -e Papierstau --error_function drucken -j 42"))
            {
                // The report body must match exactly, field order included.
                Assert.Equal("{\"errorId\":3,\"message\":\"Papierstau\",\"function\":\"drucken\",\"jobId\":42}", server.NextReport());
                run.WaitFor("Error Report gesendet");
                Assert.Equal(0, run.Count("queueNewJob"));
            }
        }

        [Fact]
        public void ReportIsKeptUnsentWithoutServerAndSentAtNextStart()
        {
            string home = NewHome();
            string url;
            // The server is opened and closed only to get a URL on which nothing then listens.
            using (Server closed = new Server())
            {
                url = closed.Url;
            }
            using (Run run = new Run(home, "-u " + url + " -m error -i 3 -e Papierstau"))
            {
                // The message is printed even though the upload fails.
                run.WaitFor("Error Report gesendet");
            }
            // The failed report stays in the store, marked unsent.
            Assert.False(StoredReport(home)["isSent"].AsBoolean);

            using (Server server = new Server(url))
            using (Run run = new Run(home, "-u " + url))
            {
                Assert.Contains("\"message\":\"Papierstau\"", server.NextReport());
                run.WaitFor("Load " + url);
            }
            Assert.True(StoredReport(home)["isSent"].AsBoolean);
        }

        [Fact]
        public void BadArgumentGoesOnWithDefaults()
        {
            // -j abc fails to parse, so all defaults come back, with -1 meaning no job or restart.
            AppArgs args = new App().detectArgs(new[] { "-j", "abc" });
            Assert.Equal(-1, args.PrintJobId);
            Assert.Equal(-1, args.RestartId);
        }

        [Fact]
        public void QueueNewJobSendsEachJobOnceAndNoneNever()
        {
            MainWin window = new MainWin();
            IntPtr handle = window.Handle; // Invoke needs the window's handle
            App app = new App { mainWindow = window };
            TextWriter stdout = Console.Out;
            StringWriter page = new StringWriter();
            Console.SetOut(page);
            app.QueueNewJob(42);
            app.QueueNewJob(42);
            app.QueueNewJob(-1);
            app.ReInit();
            app.QueueNewJob(42);
            Console.SetOut(stdout);
            // The repeated 42 and the -1 send nothing; ReInit clears the set, so 42 is sent again.
            Assert.Equal("ExecuteScript queueNewJob(42);\nExecuteScript reInit();\nExecuteScript queueNewJob(42);\n", page.ToString());
        }
    }
}
