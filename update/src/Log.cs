/*
 * Appends timestamped lines to Update.log in the application's base folder, using a shared lock to
 * serialize writes across threads. Before each write, FileCopy checks the log's size. Above 20 MB
 * it renames the log to a dated backup and starts an empty one. Both logging entry points swallow
 * every exception, so logging never reaches the caller as an error.
 */
using System;
using System.Text;
using System.IO;

namespace update
{
    internal static class Log
    {
        /// <summary>
        /// Full log path, set by the static constructor before any other member of Log is used.
        /// </summary>
        public static string sFile = null;

        /// <summary>
        /// 静态构造函数
        /// </summary>
        /// <returns>无</returns>
        /// <remarks>
        /// 初始化日志文件，如果文件不存在则创建
        /// </remarks>
        static Log()
        {
            try
            {
                //初始化日志文件
                sFile = AppDomain.CurrentDomain.BaseDirectory + "Update.log";
                if (!File.Exists(sFile))
                    System.IO.File.Create(sFile).Close();
            }
            catch
            {
            }
        }
        internal static object oLock = new object();

        /// <summary>
        /// Only LogDebug checks this flag; LogError always writes.
        /// </summary>
        internal static bool bLogDebug = true;

        /// <summary>
        /// 记录调试日志
        /// </summary>
        /// <param name="errorText">调试日志内容</param>
        /// <returns>无</returns>
        /// <remarks>
        /// <para>写入调试信息</para>
        /// </remarks>
        internal static void LogDebug(string errorText)
        {
            if (bLogDebug == false)
                return;

            try
            {
                // Null or empty text is dropped, so no entry with an empty message is written.
                if (!string.IsNullOrEmpty(errorText))
                {
                    WriteLog(errorText);
                }
            }
            catch (System.Exception)
            {
            }
        }

        internal static void LogError(string errorText)
        {
            try
            {
                if (!string.IsNullOrEmpty(errorText))
                {
                    WriteLog(errorText);
                }
            }
            catch (System.Exception)
            {
            }
        }


        internal static void WriteLog(string text)
        {

            try
            {
                // The size check runs before the lock is taken. Each entry is written as local
                // time, five dashes, the text and CRLF.
                FileCopy fileCopy = new FileCopy();
                fileCopy.BackUpFile();
                string stBuffer = System.DateTime.Now.ToString()
                    + "-----" + text
                    + "\r\n";
                lock (oLock)
                {
                    using (FileStream fs = new FileStream(sFile, System.IO.FileMode.Append))
                    {

                        // Encoding.Default is the system ANSI code page on .NET Framework, so the
                        // log's bytes follow the machine's locale.
                        StreamWriter sw = new StreamWriter(fs, Encoding.Default);
                        sw.Write(stBuffer);
                        sw.Flush();
                        sw.Close();
                        sw.Dispose();

                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }

    internal class FileCopy
    {

        /// <summary>
        /// 备份当前日志文件
        /// </summary>
        /// <returns>无</returns>
        /// <remarks>
        /// <para>
        /// 备份当前日志文件，拷贝完毕后删除源文件
        /// </para>
        /// </remarks>
        public void BackUpFile()
        {
            try
            {
                string exeLogpath = AppDomain.CurrentDomain.BaseDirectory + "Update.log";
                if (!File.Exists(exeLogpath))
                    return;

                FileInfo logFileInfo = new FileInfo(exeLogpath);

                // 20971520 bytes is 20 × 1024 × 1024, i.e. 20 MB. The backup name is
                // Update.log.bak followed by yyyyMMdd. MoveTo throws if that backup name already
                // exists, and the exception is swallowed, leaving the current log in place.
                if (logFileInfo.Length > 20971520L)
                {
                    logFileInfo.MoveTo(exeLogpath + ".bak" + System.DateTime.Now.ToString("yyyyMMdd"));
                    if (File.Exists(exeLogpath))
                    {
                        File.Delete(exeLogpath);
                    }
                    File.Create(exeLogpath).Close();
                }
            }
            catch (Exception)
            {
            }

        }

    }
}
