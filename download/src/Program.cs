/*
 * Entry point that allows only one running copy through a named mutex, then shows the DownloadSyn
 * form, passing the command-line arguments to its constructor when there are any. Startup errors
 * and duplicate launches are only written to the log.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Resources;

namespace download
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            bool blnCanRun;
            // The mutex is requested already owned; blnCanRun comes back false when another
            // process created it first, so a second copy shows no window.
            Mutex m = new Mutex(true, "M51Download", out blnCanRun);
            if (blnCanRun)
            {

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                try
                {
                    if (args.Length == 0)
                    {
                        Application.Run(new DownloadSyn());
                    }
                    else
                    {
                        Application.Run(new DownloadSyn(args));
                    }
                    
                }
                catch (Exception e)
                {
                    // Logging is wrapped so that a failure while writing the log cannot escape
                    // Main.
                    try
                    {
                        Log.LogError("启动更新程序错误1:" + e.Message);
                    }
                    catch { }
                }
                finally
                {
                    // Releasing here lets a later launch take the mutex once the form closes or
                    // startup fails.
                    m.ReleaseMutex();
                }
            }
            else
            {
                Log.LogError("启动：程序已经启动！请不要重复启动");
            }
        }
    }
}
