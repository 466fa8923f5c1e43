using CefSharp;
using CefSharp.WinForms;
using LiteDB;
using Microsoft.Win32;
using Outputmanager.API;
using OutputManagerWinForms.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace OutputManagerWinForms
{
    static class Program
    {
        public static string AppVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        public static int currentUserId = -1;
        public static int currentJobId = -1;
        public const string DEBUG_CLIENT_URL = "http://10.10.21.206:8080";

        public static string apiUrl;
        public const string HTTP_API_NAMESPACE = "bf.printer.api";
        public static ApplicationMode appMode = ApplicationMode.Printing;

        public const string API_RELATIVE_URL = "/driver/api/v1";
        public const string API_VERSION = "1.0";
        public const string REGISTRY_HIVE_ROOT = @"Software\jalvotor\BFPrinter";
        public static string RegistryHive
        {
            get
            {
                string url = REGISTRY_HIVE_ROOT + @"\" + API_VERSION + @"\" + appArgs.Url;
                RegistryKey existing = Registry.CurrentUser.OpenSubKey(url, true);
                if (existing == null) {
                    Registry.CurrentUser.CreateSubKey(url, RegistryKeyPermissionCheck.ReadWriteSubTree).Close();
                    RegistryKey key = Registry.CurrentUser.OpenSubKey(url, true);

                    key.SetValue("username", "");
                    key.SetValue("password", "");
                    key.Flush();
                    key.Close();
                }
                existing?.Close();
                return url;
            }
        }

        public static string RegistryRootHive
        {
            get
            {
                return REGISTRY_HIVE_ROOT + "\\" + API_VERSION;
            }
        }

        private static App _app;
        public static AppArgs appArgs;

        private static FlawlessCode.SingleInstance singleInstance = null;
        public static Guid guid = new Guid("{85182695-8203-4985-A543-2ACD30FD0396}");

        public static MainWin MainWindow = null;

        [STAThread]
        static void Main(String[] args)
        {
            Utils utils = new Utils();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            CefSettings settings = new CefSettings();
#if DEBUG
            settings.RemoteDebuggingPort = 8088;
#endif
            settings.Locale = "de";
            settings.UserAgent = "Outputmanager-PrintGUI-x86;" + utils.__getContainerBuild();
            settings.CachePath = Path.GetFullPath("cache");
            settings.LogSeverity = LogSeverity.Verbose;
            CefSharpSettings.LegacyJavascriptBindingEnabled = true;
            Cef.EnableHighDPISupport();
            Cef.Initialize(settings, true, browserProcessHandler: null);

            MainWin window = new MainWin();
            _app = new App();
            _app.mainWindow = window;
            MainWindow = window;
            

            appArgs = _app.detectArgs(args);

            singleInstance = new FlawlessCode.SingleInstance(guid.ToString() + System.Diagnostics.Process.GetCurrentProcess().SessionId);

            if (!singleInstance.IsFirstInstance)
            {
                singleInstance.PassArgumentsToFirstInstance(args);
            }
            else
            {
                singleInstance.ArgumentsReceived += singleInstance_ArgumentsReceived;
                singleInstance.ListenForArgumentsFromSuccessiveInstances();

                // client -u argument overrides lastUsedServerUrl from registry
                if (!string.IsNullOrEmpty(appArgs.Url)) {
                    SetLastUsedServerURL(appArgs.Url);
                }
                else {
                    appArgs.Url = GetLastUsedServerURL();
                }

                apiUrl = appArgs.Url + Program.API_RELATIVE_URL;
                try
                {
                   
                        setupDatabaseAndSendRemainingReports();
                    
                   
                }
                catch (Exception ex) {
                    Console.WriteLine(ex.Message);
                }

                window.setArgs(appArgs);
                window.initTrayIcon();
                Application.Run(window);  
            }
            Cef.Shutdown();
            singleInstance.Dispose();
        }

        private static void setupDatabaseAndSendRemainingReports()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "bfprint");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            using (LiteDatabase db = new LiteDatabase(Path.Combine(folder, "errors.db")))
            {
                var col = db.GetCollection<Dictionary<string, object>>("errors");

                var results = col.FindAll();

                foreach (Dictionary<string, object> item in results)
                {
                    if (item.ContainsKey("isSent") && item["isSent"].ToString() == "True")
                    {
                        continue;
                    }
                    ErrorException e = new ErrorException();
                    e.sendObject = item;
                    bool isSent = e.sendToServer();
                    e.setSendObject("isSent", isSent);
                    col.Update(item);
                }
            }
        }

        private static void SetLastUsedServerURL(string url) {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryRootHive, true);
            if (key == null) {
                Registry.CurrentUser.CreateSubKey(RegistryRootHive);
                key = Registry.CurrentUser.OpenSubKey(RegistryRootHive, true);
            }
            key.SetValue("last_url", url);
            key.Flush();
            key.Close();
        }

        private static string GetLastUsedServerURL() {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryRootHive);
            try {
                string url = key.GetValue("last_url").ToString();
                key.Close();
                return url;
            } catch (Exception) {
                key?.Close();
                return null;
            }
        }

        public static void HandleFirstPrintJob()
        {
            appMode = appArgs.AppMode;
            Console.WriteLine("handlefirstprintjob gerufen");
            _app.BringToFront();
            MainWindow.Invoke((MethodInvoker) delegate {
                MainWindow.initJsVariables();
                handleArgs(appArgs);
                return;
            });
        }

        public static void handleArgs(AppArgs args)
        {
            if (args.AppMode == ApplicationMode.Printing)
            {
                _app.QueueNewJob(args.PrintJobId);
            }
            if (args.AppMode == ApplicationMode.Error)
            {
                _app.PushError(args.ErrorId, args.ErrorMessage, args.ErrorFunction, args.PrintJobId);
            }
            if (args.AppMode == ApplicationMode.Reset)
            {
                _app.ReInit();
            }
            if (args.RestartId != -1)
            {
                _app.AskForRestart(args.RestartId);
            }

            _app.BringToFront();

        }

        private static void singleInstance_ArgumentsReceived(object sender, FlawlessCode.ArgumentsReceivedEventArgs e)
        {
            AppArgs args = _app.detectArgs(e.Args);
            handleArgs(args);
          
          }

        public static void sendErrorReport(ErrorException ex)
        {
            if (ex == null)
            {
                return;
            }
            try
            {
                if (appArgs.PrintJobId != -1 && !ex.sendObject.ContainsKey("jobId"))
                {
                    ex.setSendObject("jobId", appArgs.PrintJobId);
                }
             
                bool sent = ex.sendToServer();
                ex.setSendObject("isSent", sent);

                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "bfprint");
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                using (LiteDatabase db = new LiteDatabase(Path.Combine(folder, "errors.db")))
                {
                    var col = db.GetCollection<Dictionary<string, object>>("errors");
                    col.Insert(ex.sendObject);
                }
                Console.WriteLine("Error Report gesendet");
            }
            catch (Exception err)
            {
                Console.WriteLine(err.Message);
            }
        }
    }
}
