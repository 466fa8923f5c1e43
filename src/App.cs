/*
 * Turns program events into calls of the page's script functions in mainWindow, and sends error
 * reports. QueueNewJob and ReInit share a set of job ids already sent, and every access locks it.
 * A job therefore reaches the page at most once until ReInit clears the set. mainWindow must be
 * set before any method that sends script.
 */
using CommandLine;
using Outputmanager.API;
using System.Collections.Generic;
using System.Web;
using System.Windows.Forms;

namespace OutputManagerWinForms
{
    public class App
    {
        public MainWin mainWindow;
        private HashSet<int> queuedJobs = new HashSet<int>();

        public AppArgs detectArgs(string[] args)
        {
            ParserResult<AppArgs> result = Parser.Default.ParseArguments<AppArgs>(args);
            // An argument that can't be parsed, such as -j abc, gives the result of parsing no
            // arguments, so all defaults come back instead of a failure.
            if (result.Tag == ParserResultType.NotParsed)
            {
                // go on with the defaults
                result = Parser.Default.ParseArguments<AppArgs>(new string[0]);
            }
            return result.Value;
        }

        public void QueueNewJob(int jobId)
        {
            lock (queuedJobs)
            {
                // -1 means no job, and Add returns false for an id already in the set, so queuing
                // 42 twice sends only one call.
                if (jobId == -1 || !queuedJobs.Add(jobId))
                {
                    return;
                }
            }
            mainWindow.executeScript("queueNewJob(" + jobId + ");");
        }

        public void PushError(int errorId, string message, string function, int jobId)
        {
            mainWindow.executeScript("pushError(" + errorId + ", " + HttpUtility.JavaScriptStringEncode(message, true) + ", "
                + HttpUtility.JavaScriptStringEncode(function, true) + ", " + jobId + ");");
            ErrorException ex = new ErrorException();
            ex.setSendObject("errorId", errorId);
            ex.setSendObject("message", message);
            ex.setSendObject("function", function);
            // -1 means no job, so that report carries no jobId field.
            if (jobId != -1)
            {
                ex.setSendObject("jobId", jobId);
            }
            Program.sendErrorReport(ex);
        }

        public void ReInit()
        {
            lock (queuedJobs)
            {
                queuedJobs.Clear();
            }
            mainWindow.executeScript("reInit();");
        }

        public void AskForRestart(int restartId)
        {
            mainWindow.executeScript("askForRestart(" + restartId + ");");
        }

        public void BringToFront()
        {
            mainWindow.Invoke((MethodInvoker) mainWindow.showInFront);
        }
    }
}
