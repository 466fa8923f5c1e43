// Stand-in for CefSharp, the embedded Chromium browser, which is not served here and cannot
// run here: it renders nothing and runs no script. It only writes each address it loads and
// each script it is given to standard output and shows them as lines in the control.
using System;
using System.Threading;
using System.Windows.Forms;

namespace CefSharp
{
    public enum LogSeverity
    {
        Verbose
    }

    public class CefSettings
    {
        public int RemoteDebuggingPort { get; set; }
        public string Locale { get; set; }
        public string UserAgent { get; set; }
        public string CachePath { get; set; }
        public LogSeverity LogSeverity { get; set; }
    }

    public static class CefSharpSettings
    {
        public static bool LegacyJavascriptBindingEnabled { get; set; }
    }

    public static class Cef
    {
        public static void EnableHighDPISupport()
        {
        }

        public static bool Initialize(CefSettings settings, bool performDependencyCheck, object browserProcessHandler)
        {
            return true;
        }

        public static void Shutdown()
        {
        }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
    }
}

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : ListBox
    {
        private string address;

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public void Load(string url)
        {
            address = url;
            Write("Load " + url);
            if (IsHandleCreated)
            {
                RaiseFrameLoadEnd();
            }
        }

        public void ExecuteScriptAsync(string script)
        {
            Write("ExecuteScript " + script);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (address != null)
            {
                RaiseFrameLoadEnd();
            }
        }

        private void RaiseFrameLoadEnd()
        {
            new Thread(() => FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs())) { IsBackground = true }.Start();
        }

        private void Write(string line)
        {
            Console.WriteLine(line);
            Items.Add(line);
        }
    }
}
