/*
 * Runs the updater's window as a single instance, guarded by the named mutex M51Update. An
 * instance that can't create the mutex, or can't acquire it within 10 ms, exits quietly. The
 * instance that acquires it waits two seconds, then shows UpdateDlg and passes on any command-line
 * arguments.
 */
using System;
using System.Windows.Forms;

namespace update
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            System.Threading.Mutex mutex;
            try
            {
                mutex = new System.Threading.Mutex(false, "M51Update");
            }
            catch (System.Exception)
            {
                return;
            }
            using (mutex)
            {
                if (!mutex.WaitOne(10, false))
                    return;

                System.Threading.Thread.Sleep(2000);
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                if (args.Length == 0)
                    Application.Run(new UpdateDlg());
                else
                    Application.Run(new UpdateDlg(args));
            }

        }
    }
}
