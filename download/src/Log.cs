/*
 * Appends timestamped lines to Update.log in the application's base folder and rotates that file
 * when it grows large. The static constructor fixes the path and creates an empty file. LogDebug,
 * which does nothing while bLogDebug is false, and LogError both pass non-empty text to WriteLog.
 * WriteLog first has FileCopy.BackUpFile rename an oversized log, then appends under oLock, and
 * swallows every exception.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace download
{
    static class Log
    {
        internal static object oLock = new object();
        internal static bool bLogDebug = true;//出现问题时候打开
        public static string sFile = null;   
        static Log()
        {
            try
            {
                sFile = AppDomain.CurrentDomain.BaseDirectory + "Update.log";
                if (!File.Exists(sFile))
                {
                    File.Create(sFile).Close();
                }
            }
            catch { }
        }
        internal static void LogDebug(string errorText)
        {
            if (!bLogDebug) return;
            try
            {
                if (!String.IsNullOrEmpty(errorText))
                {
                    WriteLog(errorText);
                }
            }
            catch (Exception)
            {
            }
        }
        //-----写入err 日志文件-----
        internal static void LogError(string errorText)
        {
            try
            {
                if (!String.IsNullOrEmpty(errorText))
                {
                    WriteLog(errorText);
                }
            }
            catch (Exception)
            {
            }
        }
        //-----向日志文件写入文本-----
        internal static void WriteLog(string text)
        {
            try
            {
                FileCopy fc = new FileCopy();
                fc.BackUpFile();
                // A line is the current local time in the culture's default format, five dashes,
                // the text and CRLF.
                string strLine = DateTime.Now.ToString() + "-----" + text + "\r\n";
                lock (Log.oLock)
                {
                    // oLock only orders writers within this process, and FileMode.Append also
                    // creates the file if the static constructor could not.
                    FileStream fs = new FileStream(sFile, FileMode.Append);
                    StreamWriter sWriter = new StreamWriter(fs, Encoding.Default);
                    sWriter.Write(strLine);
                    sWriter.Flush();
                    sWriter.Close();
                    sWriter.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }
    }


    class FileCopy
    {
        public void BackUpFile()
        {
            try
            {
                string oldFilePath = AppDomain.CurrentDomain.BaseDirectory + "Update.log";
                if (!File.Exists(oldFilePath))
                    return;

                FileInfo fi = new FileInfo(oldFilePath);
                // 20 * 1024 * 1024 is 20971520 bytes, so a log of exactly that size is kept and
                // one byte more triggers the rename.
                if (fi.Length > 20 * 1024 * 1024)
                {
                    // A second rotation on the same day finds the .bak name already taken, so
                    // MoveTo throws and the catch leaves the log as it is.
                    fi.MoveTo(oldFilePath + ".bak"+DateTime.Now.ToString("yyyyMMdd"));
                    if (File.Exists(oldFilePath))
                    {
                        File.Delete(oldFilePath);
                    }
                    File.Create(oldFilePath).Close();
                }
            }
            catch (Exception) { }
        }
    }
}
