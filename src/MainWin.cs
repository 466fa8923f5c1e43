/*
 * A window filled by the embedded browser, which loads the page at args.Url and takes values and
 * calls from the rest of the program as script. The first completed frame load starts
 * Program.HandleFirstPrintJob. Double-clicking the tray icon restores the window.
 */
using CefSharp;
using CefSharp.WinForms;
using OutputManagerWinForms.Properties;
using System.Web;
using System.Windows.Forms;

namespace OutputManagerWinForms
{
    public class MainWin : Form
    {
        private ChromiumWebBrowser browser = new ChromiumWebBrowser();
        private NotifyIcon trayIcon;
        private bool pageLoaded = false;

        public MainWin()
        {
            Text = Application.ProductName;
            Icon = Resources.app_icon;
            browser.Dock = DockStyle.Fill;
            browser.FrameLoadEnd += browser_FrameLoadEnd;
            Controls.Add(browser);
        }

        public void setArgs(AppArgs args)
        {
            browser.Load(args.Url);
        }

        public void initTrayIcon()
        {
            trayIcon = new NotifyIcon();
            trayIcon.Icon = Resources.app_icon;
            trayIcon.Text = Application.ProductName;
            trayIcon.DoubleClick += (sender, e) => showInFront();
            trayIcon.Visible = true;
        }

        public void initJsVariables()
        {
            // apiUrl is escaped and double-quoted, while the version and mode go inside single
            // quotes as they are.
            executeScript("var apiUrl = " + HttpUtility.JavaScriptStringEncode(Program.apiUrl, true)
                + "; var appVersion = '" + Program.AppVersion + "'; var appMode = '" + Program.appMode + "';");
        }

        public void executeScript(string script)
        {
            // Invoke runs the call on the window's thread and waits for it, so the window's handle
            // must already exist.
            Invoke((MethodInvoker) delegate {
                browser.ExecuteScriptAsync(script);
            });
        }

        public void showInFront()
        {
            Show();
            if (WindowState == FormWindowState.Minimized)
            {
                WindowState = FormWindowState.Normal;
            }
            Activate();
        }

        private void browser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            // FrameLoadEnd can fire for each frame and each load, and only the first one starts
            // the print job handling.
            if (pageLoaded)
            {
                return;
            }
            pageLoaded = true;
            Program.HandleFirstPrintJob();
        }
    }
}
