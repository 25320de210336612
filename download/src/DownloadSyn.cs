/*
 * Downloads an update file set and then hands off to an installer. At construction the form reads
 * the download-info XML to pick a DownType. On Load it asks the user or goes straight on, ends the
 * running processes, and starts a BackgroundWorker. The worker rebuilds the info file through
 * analasysInfoFromServer, then walks the KP and DC file lists: files whose MD5 already matches are
 * skipped, the rest are fetched over HTTP with retries, and each file's DownStatus is written
 * back. Progress reaches the label, bar and log box through Invoke. When the worker finishes the
 * form closes, and FormClosing reports success, copies update.exe out of the KP\app folder and
 * starts it, but only if alreadyDownloadFilesCount equals totalFilesCountToDownload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Threading;
using System.Net;
using System.Diagnostics;
using System.IO;

using System.Xml;



namespace download
{
    public partial class DownloadSyn : Form
    {
        /// <summary>
        /// Created lazily in DoWorks. FormClosing uses a non-null worker as the sign that a
        /// download was actually started, so closing after the user declines never reports success.
        /// </summary>
        BackgroundWorker worker = null;
        /// <summary>
        /// Read from the TotalFilesCount node inside the worker. It is the divisor for every
        /// percentage and is compared with alreadyDownloadFilesCount in RunWorkComplete and
        /// FormClosing to decide whether the update completed.
        /// </summary>
        int totalFilesCountToDownload = 0;
        /// <summary>
        /// Increments once per file whose MD5 matches, either before or after downloading. Rejected
        /// paths and failed downloads are skipped without counting, so equality with the total
        /// means every listed file was verified.
        /// </summary>
        int alreadyDownloadFilesCount = 0;
        /// <summary>
        /// Starts as UerChoose. It is overwritten by the constructor from UpdateType, by
        /// setDownloadType, and in DownloadSyn_Load when the user accepts the update. Load,
        /// DoWorks, Shown, setFormVisible and showBallTips all branch on it.
        /// </summary>
        DownType downType = DownType.UerChoose;

        /// <summary>
        /// Set to true only by the inner catch of the worker, after a download step throws. Public
        /// so the caller can inspect the outcome after the form closes.
        /// </summary>
        public bool downloadExcetion = false;
        /// <summary>
        /// Becomes true only in FormClosing, when every counted file was verified. It is the flag
        /// that allows update.exe to be launched.
        /// </summary>
        public bool isDownloadCompleted = false;
        /// <summary>
        /// Lazily loaded copy of the info file, shared by changeDownloadStatus and
        /// alritecBTN1_Click. Once loaded it is reused rather than reread, and changeDownloadStatus
        /// writes this whole document back to disk on each status change.
        /// </summary>
        XmlDocument docDownInfo = null;
        /// <summary>
        /// Captured from KP/Version during the worker. Together with ds_dcmVer it is sent with both
        /// the BeginDownload and the DownloadSucc status reports.
        /// </summary>
        private string ds_kpmVer = "";
        private string ds_dcmVer = "";
       
        /// <summary>
        /// Starts true to match btnShow's initial text. btnShow_Click flips it and resizes the form
        /// around panel4.
        /// </summary>
        bool isShowDetail = true;
        /// <summary>
        /// Shared helper used for reading and saving the info file, MD5 comparison, decryption and
        /// folder setup. DoWorks recreates it if it has been set to null.
        /// </summary>
        UpdateUtil upUtil = new UpdateUtil();

        /// <summary>
        /// Passed unchanged to update.exe as its Arguments when non-empty; it stays empty when the
        /// parameterless constructor is used.
        /// </summary>
        string str_qdcs = "";        //启动参数
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="args"></param>
        public DownloadSyn(string[] args)
        {

            InitializeComponent();
            // args[0] is read unconditionally, so the array must hold at least one element; an
            // empty array throws IndexOutOfRangeException here.
            str_qdcs = args[0];
            Log.LogDebug("download启动参数"+str_qdcs);

            // Looks for an optional suffix after '~' of the form "...:<flag>". Example "ab~x:1":
            // tildeIndex is 2, afterTilde is "x:1", colonIndex is 1, and the character after the
            // colon is "1", so the form is hidden. A '~' at index 0 is ignored because the test is
            // > 0.
            int tildeIndex = str_qdcs.IndexOf('~');
            if (tildeIndex > 0)
            {
                string afterTilde = str_qdcs.Remove(0, tildeIndex + 1);
                int colonIndex = afterTilde.IndexOf(":");
                if (colonIndex > 0 && afterTilde.Substring(colonIndex + 1, 1) == "1")
                {
                    // UpdateType has not been parsed yet at this point, so downType still holds
                    // its field default UerChoose. setFormVisible therefore always moves the form
                    // off-screen here.
                    setFormVisible(false);
                }

            }



            // Clearing XmlResolver stops LoadXml from fetching external DTDs or entities. Content
            // that is not well-formed makes LoadXml throw XmlException out of the constructor.
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(upUtil.getFileContent(UpdateBean.downloadInfoFileName));

            // "0", "1" and "2" map to the three DownType values. Any other text leaves downType
            // unchanged, which is UerChoose at this point.
            XmlNode node = doc.SelectSingleNode("KPRJ/KP/UpdateType");
            if(node!=null)
            {
                switch (node.InnerText)
                {
                    case "0":
                        this.downType = DownType.UerChoose;
                        break;
                    case "1":
                        this.downType = DownType.ForceAsyn;
                        break;
                    case "2":
                        this.downType = DownType.ForceSyn;
                        break;
                }
            }
            else
            {
                // A file without KPRJ/KP/UpdateType is treated as a forced, visible update.
                this.downType = DownType.ForceSyn;
            }

            // Called only after the info file has been read, so the folder setup cannot change
            // which update type was chosen.
            this.upUtil.initFolder();
        }
        /// <summary>
        /// 无参构造函数
        /// </summary>
        public DownloadSyn()
        {

            // Same initialisation as the argument constructor, minus the launch-argument parsing.
            // str_qdcs stays empty, so update.exe is later started without Arguments.
            InitializeComponent();



            // The resolver is cleared before loading here too; a malformed info file throws out of
            // this constructor as well.
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(upUtil.getFileContent(UpdateBean.downloadInfoFileName));

            // Uses the same mapping as the other constructor: "0", "1", "2", and ForceSyn when the
            // node is absent.
            XmlNode node = doc.SelectSingleNode("KPRJ/KP/UpdateType");
            if (node != null)
            {
                switch (node.InnerText)
                {
                    case "0":
                        this.downType = DownType.UerChoose;
                        break;
                    case "1":
                        this.downType = DownType.ForceAsyn;
                        break;
                    case "2":
                        this.downType = DownType.ForceSyn;
                        break;
                }
            }
            else
            {
                this.downType = DownType.ForceSyn;
            }

            // The folder is initialised last, as in the other constructor.
            this.upUtil.initFolder();
        }

        private void drawProgressBar(int CurrentValue, int maxValue)
        {
            // Maximum is assigned before Value because ProgressBar throws
            // ArgumentOutOfRangeException when Value exceeds the current Maximum. This method
            // touches controls directly, so it is only reached through Invoke.
            progressBar1.Maximum = maxValue;
            progressBar1.Value = CurrentValue;
        }

        private void saveDownloadStatus(string status)
        {
            // Rewrites KPRJ/DownloadStatus on disk. The worker calls it with "1" when downloading
            // starts and "2" when every file is counted. Any exception is swallowed, so a failed
            // write leaves the old status in place.
            try
            {
                // Without an info file there is nothing to update, so the method returns silently.
                if (!File.Exists(UpdateBean.downloadInfoFileName))
                {
                    return;
                }

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(upUtil.getFileContent(UpdateBean.downloadInfoFileName));

                //更改根节点DownLoadStatus节点的值，防止节点不存在或者重复添加

                XmlNode xn1 = doc.SelectSingleNode("KPRJ/DownloadStatus");
                // When the node is absent the document is saved back unchanged rather than gaining
                // a new node.
                if (xn1 != null)
                {
                    xn1.InnerText = status;
                }


                // Saves the whole reparsed document, not just the one node.
                upUtil.saveFile(UpdateBean.downloadInfoFileName, doc.InnerXml);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 更改执行进度
        /// </summary>
        /// <param name="CurrentValue"></param>
        /// <param name="maxValue"></param>
        private void changeProgressBarPercent(int CurrentValue, int maxValue)
        {
            // Invoke is needed because the worker thread calls this method. Integer division
            // truncates: 3 of 8 files gives 3*100/8 = 37, so the label shows "37%". The worker
            // returns before any call when the total is 0, so maxValue is never zero here.
            lblMSG.Invoke((EventHandler)(delegate
            {
                int percent = CurrentValue * 100 / maxValue;
                lblMSG.Text = percent + "%";
            }));
            // This second Invoke also blocks the worker until the UI thread has moved the bar.
            progressBar1.Invoke((EventHandler)(delegate
            {
                drawProgressBar(CurrentValue, maxValue);
            }));
        }

        /// <summary>
        /// 添加下载文件执行状态
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="status"></param>
        private void addDownloadLog(string fileName, string status)
        {
            // Appends with no trailing newline, so an entry stays on the same line until
            // changeStatus adds Environment.NewLine or the next caller prefixes one. Invoke blocks
            // the worker until the UI thread has applied the text.
            textBox1.Invoke((EventHandler)(delegate
            {
                textBox1.Text += fileName + "....." + status;
                textBox1.ScrollToCaret();
            }));
        }

        /// <summary>
        /// 修改下载完成标识
        /// </summary>
        private void changeStatus(string status)
        {
            // Only the DownloadSuccess status changes the log; any other status is ignored.
            if (status.Equals(UpdateBean.DownloadSuccess))
            {
                textBox1.Invoke((EventHandler)(delegate
                {
                    // String.Replace swaps every occurrence of the Downloading text anywhere in
                    // the log, not only on the newest entry.
                    textBox1.Text = textBox1.Text.Replace(UpdateBean.Downloading, UpdateBean.DownloadSuccess);
                    textBox1.Text += Environment.NewLine;
                    // The caret is moved to the end before ScrollToCaret so the view follows the
                    // newest line.
                    textBox1.SelectionStart = textBox1.Text.Length;
                    textBox1.ScrollToCaret();
                }));
            }

        }

        #region 下载文件方法
        /// <summary>
        /// 通过http方式下载文件
        /// </summary>
        /// <param name="url"></param>
        /// <param name="localFile"></param>
        private bool downloadFileHttp(string url, string localFile)
        {
            // An empty URL or target path returns false without any network attempt.
            if (url == "" || localFile == "")
            {
                return false;
            }


            // The parent folder is everything before the last backslash; both callers always build
            // localFile with backslash separators under UpdateBean.updatePath.
            string parentPath = localFile.Substring(0, localFile.LastIndexOf('\\'));
            if (!Directory.Exists(parentPath))
            {
                Directory.CreateDirectory(parentPath);
            }

            bool success = false;
            int count = 0;

            // Makes at most five attempts. count is raised inside the try, before the request, so
            // an attempt that throws still uses up one of the five.
            while (!success && count < 5)
            {
                try
                {
                    // Any file left by an earlier attempt, or an older copy, is removed before
                    // each attempt so FileMode.Create starts from an empty file.
                    if (File.Exists(localFile))
                    {
                        File.Delete(localFile);
                    }

                    count++;
                    HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                    // Timeout limits how long obtaining the response may take. Reads from the
                    // response stream are governed by ReadWriteTimeout, which keeps its default
                    // here.
                    request.Timeout = 5 * 1000;
                    // Turning keep-alive off means each file uses its own connection instead of
                    // reusing one.
                    request.KeepAlive = false;
                    using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                    using (Stream ns = response.GetResponseStream())
                    using (FileStream fs = new FileStream(localFile, FileMode.Create))
                    {
                        // Copies the body in 1 KB chunks until Read returns 0, which marks the end
                        // of the stream.
                        byte[] buffer = new byte[1024];
                        int size = ns.Read(buffer, 0, buffer.Length);
                        while (size > 0)
                        {
                            fs.Write(buffer, 0, size);
                            size = ns.Read(buffer, 0, size);
                        }

                        fs.Close();
                        ns.Close();
                    }

                    //单个下载成功后停止连接
                    request.Abort();
                    // Reached only after the full body has been copied and the streams disposed.
                    // The caller still verifies the MD5 separately.
                    success = true;
                }
                catch (Exception e1)
                {
                    // After a failure the worker thread logs the error, sleeps 5 s and logs the
                    // file as downloading again. This happens even after the fifth failure, so the
                    // worst case per file is five timeouts plus 25 s of sleeping.
                    success = false;
                    string fileName = Path.GetFileName(localFile);
                    addDownloadLog(Environment.NewLine + fileName, "文件下载异常：" + e1.Message + "5s后会重新下载！");
                    Thread.Sleep(5 * 1000);
                    addDownloadLog(Environment.NewLine + fileName, UpdateBean.Downloading);
                }

            }


            // Returns false after five failed attempts. Callers then delete whatever partial file
            // remains and skip the entry.
            return success;
        }

        /// <summary>
        /// 检查文件是否存在
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private bool checkFileExist(string fileName)
        {
            return File.Exists(fileName);
        }

        /// <summary>
        /// 判断文件路径是否位于指定目录之内
        /// </summary>
        /// <param name="baseFolder"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        private static bool isPathInFolder(string baseFolder, string path)
        {
            try
            {
                string fullBase = Path.GetFullPath(baseFolder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(path);
                // The comparison ignores case, matching Windows path semantics.
                return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Paths that GetFullPath cannot handle, such as ones with invalid characters,
                // count as outside the folder, so the caller skips the file.
                return false;
            }
        }

        /// <summary>
        /// 修改下载信息文件中指定文件的下载状态
        /// </summary>
        /// <param name="node"></param>
        /// <param name="fileName"></param>
        /// <param name="status"></param>
        private void changeDownloadStatus(string node, string fileName, string status)
        {
            // The first call loads the shared cache. This load sits outside the try, so a read or
            // parse failure reaches the caller; the worker's inner catch logs it and sets
            // downloadExcetion.
            if (docDownInfo == null)
            {
                docDownInfo = new XmlDocument();
                docDownInfo.LoadXml(upUtil.getFileContent(UpdateBean.downloadInfoFileName));
            }

            try
            {
                // node is "KP" or "DC", selecting which section's FileList to search.
                XmlNode nodeFileList = docDownInfo.SelectSingleNode("KPRJ/" + node + "/FileList");

                // A section without a FileList makes this call a no-op.
                if (nodeFileList == null)
                {
                    return;
                }

                // Each SoftFileInfo entry is scanned for its RelativePath text and its DownStatus
                // node; entries missing either field never match.
                foreach (XmlNode softNode in nodeFileList.ChildNodes)
                {
                    string tPath="";
                    XmlNode tStatus = null;

                    foreach (XmlNode subNode in softNode.ChildNodes)
                    {
                        switch (subNode.Name)
                        {
                            case "RelativePath":
                                tPath = subNode.InnerText;
                                break;
                            case "DownStatus":
                                tStatus = subNode;
                                break;
                        }
                    }

                    // The match is exact and case-sensitive on RelativePath, and only the first
                    // matching entry is changed. The whole document is saved after each change, so
                    // the info file is rewritten once per verified file.
                    if (tStatus != null && tPath.Equals(fileName))
                    {
                        tStatus.InnerText = status;
                        upUtil.saveFile(UpdateBean.downloadInfoFileName, docDownInfo.InnerXml);
                        break;
                    }

                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 根据下载方式中指定的窗体显示类型设定窗体的显示方式
        /// </summary>
        /// <param name="show"></param>
        private void setFormVisible(bool show)
        {
            // For every type except ForceSyn, the form is moved 100 px past the bottom-right
            // corner of the primary screen and switched to manual positioning. It stays open but
            // out of view; ForceSyn leaves its position alone.
            if (downType != DownType.ForceSyn)
            {
                this.Location = new Point(Screen.PrimaryScreen.Bounds.Width + 100, Screen.PrimaryScreen.Bounds.Height + 100);
                this.StartPosition = FormStartPosition.Manual;
            }
        }
        #endregion

        /// <summary>
        /// 设定下载方式
        /// </summary>
        /// <param name="type"></param>
        public void setDownloadType(DownType type)
        {
            // Only affects code that reads downType afterwards: Load, DoWorks, Shown and the close
            // button.
            this.downType = type;
        }
        /// <summary>
        /// 气球提示
        /// </summary>
        private void showBallTips(string bz)
        {

            // Forced visible updates never show balloons.
            if (downType == DownType.ForceSyn)
            {
                return;
            }
            // "0" announces the background download and "1" announces completion, each for 3000
            // ms; any other value does nothing.
            switch (bz)
            {
                case "0":
                    notifyIcon1.BalloonTipText = "发现新版本云开票助手，正在后台下载...";
                    notifyIcon1.ShowBalloonTip(3000);
                    break;
                case "1":
                    notifyIcon1.BalloonTipText = "新版云开票助手下载成功，重启软件以完成安装...";
                    notifyIcon1.ShowBalloonTip(3000);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 异步下载方法
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private void backGroundWork_doWork(object obj, DoWorkEventArgs e)
        {
            // Runs on the worker thread. Every UI update inside goes through Invoke-based helpers,
            // and the outer catch only logs.
            try
            {
                // The info file is fed back through analasysInfoFromServer unencrypted. It is
                // rebuilt to list only entries that still need work, or it is deleted when nothing
                // is left.
                analasysInfoFromServer(upUtil.getFileContent(UpdateBean.downloadInfoFileName), false);
                // The existence check must follow the rebuild, because the rebuild deletes the
                // file when no file needs downloading.
                if (!File.Exists(UpdateBean.downloadInfoFileName))
                {
                    return;
                }
                //获取下载信息文件，下载信息文件在analasysInfoFromServer已经做了处理，直接读取文件即可。

                XmlDocument doc = new XmlDocument();
                // The rebuilt file is read again because analasysInfoFromServer writes it to disk
                // and does not return it.
                doc.LoadXml(upUtil.getFileContent(UpdateBean.downloadInfoFileName));

                // Ensures a DownloadStatus node exists and marks it "1" in memory. This in-memory
                // copy is saved only on the zero-files path below.
                XmlNode downloadStatus = doc.SelectSingleNode("KPRJ/DownloadStatus");
                if (downloadStatus == null)
                {
                    XmlElement xDownloadStatus = doc.CreateElement("DownloadStatus");
                    doc.SelectSingleNode("KPRJ").AppendChild(xDownloadStatus);
                    downloadStatus = doc.SelectSingleNode("KPRJ/DownloadStatus");
                }
                downloadStatus.InnerText = "1";

                //下载信息文件里，必须有文件总数节点
                XmlNode node = doc.SelectSingleNode("KPRJ/TotalFilesCount");
                // If the node has to be created here its text is empty, and int.Parse then throws
                // FormatException, which the outer catch logs. The rebuild always writes this
                // node, so the normal path has a number.
                if (node == null)
                {
                    XmlElement xTotalFilesCount = doc.CreateElement("TotalFilesCount");
                    doc.SelectSingleNode("KPRJ").AppendChild(xTotalFilesCount);
                    node = doc.SelectSingleNode("KPRJ/TotalFilesCount");
                }
                totalFilesCountToDownload = int.Parse(node.InnerText);

                // With nothing to download, status "2" is saved and the worker ends. Both counters
                // stay 0, so RunWorkComplete and FormClosing treat this as a completed update.
                if (totalFilesCountToDownload == 0)
                {
                    downloadStatus.InnerText = "2";
                    upUtil.saveFile(UpdateBean.downloadInfoFileName, doc.InnerXml);
                    return;
                }

                //信息文件中的网址节点
                XmlNode nodeURL = doc.SelectSingleNode("KPRJ/URL");
                // Without a server URL the worker stops before downloading. The total is already
                // non-zero while the done count stays 0, so the run is treated as incomplete.
                if (nodeURL==null||nodeURL.InnerText.Trim()=="")
                {
                    return;
                }
                
                string serverURL = nodeURL.InnerText;
                
                // Writes "1" to disk through a fresh read of the file; the earlier in-memory edits
                // are not saved by this call.
                saveDownloadStatus("1");
                try
                {
                    // Cancellation is checked only here, once, before any file is fetched.
                    if (worker.CancellationPending)
                    {
                        return;
                    }
                    // The reporter is created here, but BeginDownload is sent only after the KP
                    // files are done, just before the DC section.
                    SendStatus sender = new SendStatus();
                    string ds_Version = "";
                    // The KP version becomes one segment of every KP download URL and is kept for
                    // the status reports.
                    XmlNode xnKPVer = doc.SelectSingleNode("KPRJ/KP/Version");
                    if(xnKPVer!=null)
                    {
                        ds_Version = xnKPVer.InnerText;
                        ds_kpmVer = ds_Version;//记录新版本开票软件跟底层版本号
                    }
                    
                    XmlNode xnKpm = doc.SelectSingleNode("KPRJ/KP/FileList");
                    //开票软件
                    if (xnKpm != null && xnKpm.ChildNodes.Count > 0)
                    {
                        foreach (XmlNode fileNode in xnKpm.ChildNodes)
                        {
                            #region 开票软件下载文件
                            // Each KP file waits 500 ms before it is processed; the DC loop has no
                            // such pause.
                            Thread.Sleep(500);
                            string fileName = "";
                            string pFileName = "";
                            string fileMD5 = "";
                            // Any of FileName, RelativePath or CRCValue that is missing stays
                            // empty.
                            foreach (XmlNode chFileNode in fileNode.ChildNodes)
                            {
                                switch (chFileNode.Name)
                                {
                                    case "FileName":
                                        fileName = chFileNode.InnerText;
                                        break;
                                    case "RelativePath":
                                        pFileName = chFileNode.InnerText;
                                        break;
                                    case "CRCValue":
                                        fileMD5 = chFileNode.InnerText;
                                        break;
                                }
                            }
                            addDownloadLog(fileName, UpdateBean.Downloading);
                            //用相对路径下载
                            string localFileName = UpdateBean.updatePath + "\\KP\\" + pFileName;
                            // Entries that resolve outside the KP folder are logged and skipped
                            // without counting, so the run cannot reach completion.
                            if (!isPathInFolder(UpdateBean.updatePath + "\\KP", localFileName))
                            {
                                Log.LogError("文件路径无效：" + pFileName);
                                continue;
                            }
                            string tURL = serverURL + "/upload/KPM/" + ds_Version + "/" + pFileName.Replace("\\", "/");
                            // A local copy whose MD5 already matches is marked done and counted
                            // without any network access.
                            if (upUtil.compareFileMD5(localFileName, fileMD5))
                            {

                                changeDownloadStatus("KP", pFileName, "2");
                                alreadyDownloadFilesCount++;
                                changeProgressBarPercent(alreadyDownloadFilesCount, totalFilesCountToDownload);
                                changeStatus(UpdateBean.DownloadSuccess);

                            }
                            else
                            {
                                // Short-circuit evaluation means the MD5 is checked only after a
                                // successful download. On either failure the file is deleted, the
                                // error is logged, and the entry is skipped uncounted.
                                if (!downloadFileHttp(tURL, localFileName) || !upUtil.compareFileMD5(localFileName, fileMD5))
                                {
                                    File.Delete(localFileName);
                                    Log.LogError("文件下载失败：" + pFileName);
                                    continue;
                                }
                                //文件名下载成功后，更改下载信息文件中该文件的下载状态
                                changeDownloadStatus("KP", pFileName, "2");
                                changeStatus(UpdateBean.DownloadSuccess);
                                alreadyDownloadFilesCount++;
                                changeProgressBarPercent(alreadyDownloadFilesCount, totalFilesCountToDownload);

                            }
                            #endregion
                        }
                    }
                    //dc软件
                    ds_Version = "";
                    XmlNode xnDCVer = doc.SelectSingleNode("KPRJ/DC/Version");
                    if(xnDCVer !=null)
                    {
                        ds_Version = xnDCVer.InnerText;
                        ds_dcmVer = ds_Version;//记录新版本开票软件跟底层版本号
                    }

                    //DC文件下载之前上报开始下载状态
                    sender.beginAction(REPORTSTATUS.BeginDownload, ds_kpmVer, ds_dcmVer);

                    // The DC section mirrors the KP loop, but uses the DC folder and the DCM URL
                    // segment.
                    XmlNode xnDc = doc.SelectSingleNode("KPRJ/DC/FileList");

                    if (xnDc != null && xnDc.ChildNodes.Count > 0)
                    {

                        foreach (XmlNode fileNode in xnDc.ChildNodes)
                        {
                            #region dc软件下载文件

                            string fileName = "";
                            string pFileName = "";
                            string fileMD5 = "";
                            foreach (XmlNode chFileNode in fileNode.ChildNodes)
                            {
                                switch (chFileNode.Name)
                                {
                                    case "FileName":
                                        fileName = chFileNode.InnerText;
                                        break;
                                    case "RelativePath":
                                        pFileName = chFileNode.InnerText;
                                        break;
                                    case "CRCValue":
                                        fileMD5 = chFileNode.InnerText;
                                        break;
                                }
                            }
                            addDownloadLog(fileName, UpdateBean.Downloading);
                            //下载文件
                            {
                                // DC files live under updatePath\DC and are checked against that
                                // folder only.
                                string localFileName = UpdateBean.updatePath + "\\DC\\" + pFileName;
                                if (!isPathInFolder(UpdateBean.updatePath + "\\DC", localFileName))
                                {
                                    Log.LogError("文件路径无效：" + pFileName);
                                    continue;
                                }
                                // Same URL shape as the KP files, with "DCM" as the folder segment
                                // and the DC version.
                                string tURL = serverURL + "/upload/DCM/" + ds_Version + "/" + pFileName.Replace("\\", "/");
                                // A matching local copy is marked done and counted without
                                // downloading.
                                if (upUtil.compareFileMD5(localFileName, fileMD5))
                                {
                                    changeDownloadStatus("DC", pFileName, "2");
                                    alreadyDownloadFilesCount++;
                                    changeProgressBarPercent(alreadyDownloadFilesCount, totalFilesCountToDownload);
                                    changeStatus(UpdateBean.DownloadSuccess);
                                }
                                else
                                {
                                    // The MD5 is verified after download. On a failed fetch or a
                                    // wrong hash the file is deleted and the entry skipped
                                    // uncounted.
                                    if (!downloadFileHttp(tURL, localFileName) || !upUtil.compareFileMD5(localFileName, fileMD5))
                                    {
                                        File.Delete(localFileName);
                                        Log.LogError("文件下载失败：" + pFileName);
                                        continue;
                                    }
                                    //文件名下载成功后，更改下载信息文件中该文件的下载状态
                                    changeDownloadStatus("DC", pFileName, "2");
                                    changeStatus(UpdateBean.DownloadSuccess);
                                    alreadyDownloadFilesCount++;
                                    changeProgressBarPercent(alreadyDownloadFilesCount, totalFilesCountToDownload);
                                }
                            }
                            #endregion
                        }
                    }

                    // Forces the bar and label to 100% whether or not every file succeeded.
                    changeProgressBarPercent(totalFilesCountToDownload, totalFilesCountToDownload);
                    Thread.Sleep(500);
                    doc = null;
                    // The persisted status becomes "2" only when every counted file was verified;
                    // otherwise it stays "1".
                    if (alreadyDownloadFilesCount == totalFilesCountToDownload)
                    {
                        saveDownloadStatus("2");
                    }

                }
                catch (Exception ex)
                {

                    Log.LogError("下载出现错误：" + ex.Message);
                    addDownloadLog(Environment.NewLine + "文件下载异常：", ex.ToString());
                    downloadExcetion = true;
                }
            }
            catch (Exception ex)
            {
                Log.LogError("下载出现错误：" + ex.Message);
            }


        }

        /// <summary>
        /// 异步下载过程中通知窗体下载状况方法
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private void backGroundWork_ProgressChanged(object obj, ProgressChangedEventArgs e)
        {

        }

        /// <summary>
        /// 异步下载完成执行方法
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private void backGroundWork_RunWorkComplete(object obj, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread. The completion balloon appears only when every counted file
            // was verified; the one-second sleep blocks the UI thread before the form closes.
            if (alreadyDownloadFilesCount == totalFilesCountToDownload)
            {
                showBallTips("1");
                Thread.Sleep(1000);
            }

            // The form closes whatever the outcome, and FormClosing then decides whether to launch
            // the updater.
            Close();
        }

        /// <summary>
        /// 窗体启动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DownloadSyn_Load(object sender, EventArgs e)
        {
            // Non-forced types ask first. Yes promotes the run to ForceSyn, so Shown later makes
            // the form visible and the balloons are suppressed. No hides and closes the form
            // without starting the worker.
            if (downType != DownType.ForceSyn)
            {
                if (MessageBox.Show("发现新版本云开票助手，是否下载升级？", "升级提示", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    downType = DownType.ForceSyn;
                    // The listed processes are ended before the worker starts, on both the
                    // accepted and the forced path.
                    kill51Pros();
                    DoWorks();
                }
                else
                {
                    this.Visible = false;
                    // worker is still null here, so FormClosing reports no success and launches
                    // nothing, though it still copies any update.exe it finds.
                    this.Close();
                }
            }
            else
            {
                kill51Pros();
                DoWorks();
            }
        }

        /// <summary>
        /// 下载
        /// </summary>
        private void DoWorks()
        {
            // Handlers are attached on each call, so a single call per form keeps each handler
            // attached once.
            if (worker == null)
            {
                worker = new BackgroundWorker();
            }
            worker.DoWork += new DoWorkEventHandler(backGroundWork_doWork);
            worker.ProgressChanged += new ProgressChangedEventHandler(backGroundWork_ProgressChanged);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backGroundWork_RunWorkComplete);
            // Progress and cancellation support are enabled; cancellation is only ever checked
            // once, in the worker.
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;

            // The helper is recreated if it has been set to null, since the worker uses it
            // throughout.
            if (upUtil == null)
            {
                upUtil = new UpdateUtil();
            }

            // Cleared before starting, so a completion flag from any earlier run cannot leak into
            // FormClosing.
            isDownloadCompleted = false;

            // UerChoose and ForceAsyn get identical treatment: the form is no longer topmost and
            // is moved off-screen. ForceSyn keeps the TopMost setting from form initialisation.
            if (downType == DownType.UerChoose)
            {
                this.TopMost = false;
                notifyIcon1.Visible = false;
                this.MinimizeBox = false;
                this.MaximizeBox = false;
                setFormVisible(false);
            }
            else if (downType == DownType.ForceAsyn)
            {
                this.TopMost = false;
                notifyIcon1.Visible = false;
                this.MinimizeBox = false;
                this.MaximizeBox = false;
                setFormVisible(false);
            }
            else if (downType == DownType.ForceSyn)
            {
                notifyIcon1.Visible = false;
                this.MinimizeBox = false;
                this.MaximizeBox = false;
            }

            // Shows the start balloon before the worker runs; showBallTips does nothing under
            // ForceSyn.
            showBallTips("0");
            // RunWorkerAsync throws InvalidOperationException if this worker is already busy.
            worker.RunWorkerAsync();
        }



        /// <summary>
        /// 关闭窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, EventArgs e)
        {
            // Under ForceSyn the button closes the form, which runs FormClosing. Otherwise it only
            // moves the form off-screen. The button starts hidden in the form's layout.
            if (downType == DownType.ForceSyn)
            {
                this.Close();
            }
            else
            {
                setFormVisible(false);
            }
        }

        /// <summary>
        /// 启动更新程序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DownloadSyn_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Success is reported only if a worker was started and every counted file was
            // verified, and only then is isDownloadCompleted set.
            if (worker != null && alreadyDownloadFilesCount == totalFilesCountToDownload)
            {
                isDownloadCompleted = true;
                SendStatus sendStatus = new SendStatus();
                sendStatus.beginAction(REPORTSTATUS.DownloadSucc, ds_kpmVer, ds_dcmVer);//记录新版本开票软件跟底层版本号
            }
            try
            {
                string sourceFileName = string.Empty;
                // Searches updatePath\KP\app and all its subfolders for update.exe and copies the
                // first match into the application's base directory, overwriting any existing
                // copy. The copy is attempted whether or not the download completed.
                if (Directory.Exists(UpdateBean.updatePath + "\\KP\\app"))
                {
                    string[] files = Directory.GetFiles(UpdateBean.updatePath + "\\KP\\app", "update.exe", SearchOption.AllDirectories);
                    if (files != null && files.Length != 0)
                    {
                        sourceFileName = files[0];
                    }
                    
                    // Copying proceeds only when the chosen path names an existing file.
                    if (File.Exists(sourceFileName))
                    {
                        string targetname = AppDomain.CurrentDomain.BaseDirectory + "update.exe";
                        try
                        {
                            File.Copy(sourceFileName, targetname, true);
                        }
                        catch (Exception ex1)
                        {
                            // A copy failure is only logged; the launch below then uses whatever
                            // update.exe already sits in the base directory.
                            Log.LogError("拷贝update文件错误1:" + ex1.Message);
                        }
                    }
                }
            }
            catch (Exception ex2)
            {
                Log.LogError("拷贝update文件错误2:" + ex2.Message);
            }

            // The updater is launched only after a completed download. A missing executable
            // produces a message box rather than an exception. Closing is never cancelled, so the
            // form closes either way.
            if (isDownloadCompleted)
            {
                try
                {
                    string fileName = AppDomain.CurrentDomain.BaseDirectory + "update.exe";
                    if (!File.Exists(fileName))
                    {
                        MessageBox.Show("升级程序丢失，请重新安装软件！");
                    }
                    else
                    {
                        Process p = new Process();
                        p.StartInfo.FileName = fileName;
                        p.StartInfo.CreateNoWindow = true;
                        // The original launch argument is forwarded only when one was supplied.
                        if (str_qdcs.Length > 0)
                        {
                            p.StartInfo.Arguments = str_qdcs;
                        }
                        p.Start();
                    }
                }
                catch (Exception ex1)
                {
                    Log.LogError("启动更新程序错误:" + ex1.Message);
                }

            }
        }

        /// <summary>
        /// 显示与隐藏下载详细信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnShow_Click(object sender, EventArgs e)
        {
            // Hiding shrinks the form by panel4.Height after hiding the panel; showing grows it by
            // the same height first, so repeated toggles return to the original size.
            if (isShowDetail)
            {
                panel4.Visible = false;
                textBox1.Visible = false;
                isShowDetail = false;
                this.Size = new Size(this.Size.Width, this.Size.Height - panel4.Height);
                btnShow.Text = "显示明细";
            }
            else
            {
                this.Size = new Size(this.Size.Width, this.Size.Height + panel4.Height);
                panel4.Visible = true;
                textBox1.Visible = true;
                isShowDetail = true;
                btnShow.Text = "隐藏明细";
            }
        }

        /// <summary>
        /// 鼠标移动在tips的时候，显示下载进度
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void notifyIcon1_MouseMove(object sender, MouseEventArgs e)
        {
            // Only the tray-mode types update the tooltip. For example, 5 of 20 files gives
            // 5*100/20 = 25, shown as "(25%)".
            if (downType == DownType.UerChoose || downType == DownType.ForceAsyn)
            {
                int percent = alreadyDownloadFilesCount * 100 / totalFilesCountToDownload;
                notifyIcon1.Text = "51发票助手更新中(" + percent + "%)";
            }
        }

        /// <summary>
        /// 进度百分比
        /// </summary>
        /// <param name="HasPer"></param>
        /// <returns></returns>
        public string GetDownLoadPer(bool HasPer)
        {
            try
            {
                // Integer percentage of verified files. HasPer selects "25%" or "25"; a zero total
                // raises DivideByZeroException, which the catch turns into null.
                int percent = alreadyDownloadFilesCount * 100 / totalFilesCountToDownload;
                if(HasPer)
                    return percent + "%";
                else
                    return percent + "";

            }
            catch (Exception)
            {
                return null;
            }

           
        }


        /// <summary>
        /// 点击显示窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void notifyIcon1_MouseClick(object sender, MouseEventArgs e)
        {

        }
        /// <summary>
        /// 拖动标题栏开始
        /// </summary>
        private void label2_MouseDown(object sender, MouseEventArgs e)
        {
            // Only the left button starts a drag. The cursor and form positions at press time are
            // both recorded so that later moves are computed as offsets from them.
            if (e.Button == MouseButtons.Left)
            {
                isMouseDown = true;
                mousePoint = System.Windows.Forms.Control.MousePosition;
                formPosition = this.Location;
            }
        }
        /// <summary>
        /// 拖动标题栏结束
        /// </summary>
        private void label2_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Releasing the left button ends the drag; label2_MouseMove then ignores movement.
                isMouseDown = false;

            }
        }

        /// <summary>
        /// 拖动标题栏中
        /// </summary>
        private void label2_MouseMove(object sender, MouseEventArgs e)
        {
            // The form moves by the cursor's offset from the press point. Pressed at (100,100)
            // with the form at (300,200), moving to (130,90) places the form at (330,190).
            if (isMouseDown)
            {
                //移动窗体
                int iMoveH = 0;
                int iMoveV = 0;
                Point tempPoint = System.Windows.Forms.Control.MousePosition;
                iMoveH = tempPoint.X - mousePoint.X;
                iMoveV = tempPoint.Y - mousePoint.Y;
                this.Location = new Point(formPosition.X + iMoveH, formPosition.Y + iMoveV);
            }
        }
        bool isMouseDown = false;        //窗体标题是否按下
        Point formPosition = new Point();        //窗体的位置
        Point mousePoint = new Point();         //鼠标按下的位置
        /// <summary>
        /// 窗体显示结束
        /// </summary>
        private void DownloadSyn_Shown(object sender, EventArgs e)
        {
            // Shown fires after Load. A run the user accepted has become ForceSyn by then and
            // stays visible; every other type is hidden.
            if (downType != DownType.ForceSyn)
            {
                this.Visible = false;
            }
            else
            {
                this.Visible = true;
            }
        }
        /// <summary>
        /// 更新说明
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void alritecBTN1_Click(object sender, EventArgs e)
        {
            //下载信息文件中描述节点
            VerDesc upinfo = new VerDesc();
            // The description window opens directly below this form's bottom edge.
            Point upInfoLocation = new Point(Location.X, Location.Y + this.Height);
            string upInfoDes = "";
            // Shares the lazily loaded cache with changeDownloadStatus, so it reflects the info
            // file as first loaded plus any status edits made through the cache.
            if (docDownInfo == null)
            {
                docDownInfo = new XmlDocument();
                docDownInfo.LoadXml(upUtil.getFileContent(UpdateBean.downloadInfoFileName));
            }

            XmlNode kpver = docDownInfo.SelectSingleNode("KPRJ/KP/Version");
            XmlNode kpvdesc = docDownInfo.SelectSingleNode("KPRJ/KP/VerDesc");
            XmlNode dcver = docDownInfo.SelectSingleNode("KPRJ/DC/Version");
            XmlNode dcvdesc = docDownInfo.SelectSingleNode("KPRJ/DC/VerDesc");

            // A section appears only when its Version exists, and a missing VerDesc gets a
            // placeholder text. Only the KP and DC sections are shown.
            if (kpver != null)
            {
                upInfoDes += "51发票助手（" + kpver.InnerText + "）更新说明：" + Environment.NewLine;
                upInfoDes += kpvdesc == null ? "暂无说明。" : kpvdesc.InnerText;
                upInfoDes += Environment.NewLine + Environment.NewLine;
            }
            if (dcver != null)
            {
                upInfoDes += "底层（" + dcver.InnerText + "）更新说明：" + Environment.NewLine;
                upInfoDes += dcvdesc == null ? "暂无说明。" : dcvdesc.InnerText;
                upInfoDes += Environment.NewLine + Environment.NewLine;

            }
            // Falls back to a placeholder when neither version is present, so the dialog is never
            // blank.
            upinfo.setUpDesc(string.IsNullOrWhiteSpace(upInfoDes) ? "暂无说明" : upInfoDes);
            upinfo.Location = upInfoLocation;
            upinfo.TopMost = true;
            // The dialog is modal. Afterwards this form is made topmost and activated so it
            // returns to the front.
            upinfo.ShowDialog();
            upinfo.TopMost = false;
            //让父窗体置顶
            this.TopMost = true;
            this.Activate();
        }
        /// <summary>
        /// 解析信息并读取
        /// </summary>
        /// <param name="infoFromServer"></param>
        /// <param name="isEncrpty"></param>
        private void analasysInfoFromServer(string infoFromServer, bool isEncrpty)
        {
            // Any failure is rethrown unchanged; in the worker it reaches the outer catch and is
            // only logged.
            try
            {
                string serverInfo = string.Empty;
                // Encrypted input is decrypted through upUtil first; the worker always passes
                // false and supplies plain XML.
                if (isEncrpty)
                {
                    serverInfo = upUtil.getDecrptData(infoFromServer);
                }
                else
                {
                    serverInfo = infoFromServer;
                }



                XmlDocument doc = new XmlDocument();
                // External resolution is disabled before the source XML is parsed.
                doc.XmlResolver = null;
                doc.LoadXml(serverInfo);

                //封装下载信息文件
                XmlDocument downInfoDoc = new XmlDocument();
                downInfoDoc.AppendChild(downInfoDoc.CreateXmlDeclaration("1.0", "GBK", null));
                XmlElement eKPRJ = downInfoDoc.CreateElement("KPRJ");
                downInfoDoc.AppendChild(eKPRJ);
                XmlElement downLoadStatus = downInfoDoc.CreateElement("DownloadStatus");
                downLoadStatus.InnerText = "0";
                eKPRJ.AppendChild(downLoadStatus);
                XmlElement saveAddress = downInfoDoc.CreateElement("SavePosition");
                saveAddress.InnerText = Path.Combine(UpdateBean.updatePath, "updateFile");
                eKPRJ.AppendChild(saveAddress);

                XmlNode nodeFile = doc.SelectSingleNode("KPRJ");
                // A source with no KPRJ root, or an empty one, returns before anything is written,
                // leaving the existing file untouched.
                if (nodeFile == null || nodeFile.ChildNodes.Count < 1)
                {
                    return;
                }


                //写入文件总数
                int totalFilesCount = 0;

                // Only known child names are copied. When the input is a file this method wrote
                // earlier, its DownloadStatus, SavePosition and TotalFilesCount fall through to
                // default and are regenerated.
                foreach (XmlNode node in nodeFile.ChildNodes)
                {
                    string name = node.Name;
                    switch (name)
                    {
                        case "URL":
                            XmlElement downNoticeList = downInfoDoc.CreateElement("URL");
                            downNoticeList.InnerText = node.InnerText;
                            eKPRJ.AppendChild(downNoticeList);
                            break;
                        case "IP":
                            XmlElement downIP = downInfoDoc.CreateElement("IP");
                            downIP.InnerText = node.InnerText;
                            eKPRJ.AppendChild(downIP);
                            break;
                        // An empty KP element is always added; it is filled only when both
                        // UpdateType and Version exist in the source.
                        case "KP":
                            XmlElement downKP = downInfoDoc.CreateElement("KP");
                            eKPRJ.AppendChild(downKP);
                            //公用节点
                            if (doc.SelectSingleNode("KPRJ/KP/UpdateType") != null && doc.SelectSingleNode("KPRJ/KP/Version") != null)
                            {
                                foreach (XmlNode xNode in node.ChildNodes)
                                {
                                    name = xNode.Name;
                                    switch (name)
                                    {
                                        case "UpdateType":
                                            XmlElement downKPUpdateType = downInfoDoc.CreateElement("UpdateType");
                                            downKPUpdateType.InnerText = xNode.InnerText;
                                            downKP.AppendChild(downKPUpdateType);
                                            break;
                                        case "Version":
                                            XmlElement downKPVersion = downInfoDoc.CreateElement("Version");
                                            downKPVersion.InnerText = xNode.InnerText;
                                            downKP.AppendChild(downKPVersion);
                                            break;
                                        //版本描述节点
                                        case "VerDesc":
                                            XmlElement downKPVerDesc = downInfoDoc.CreateElement("VerDesc");
                                            downKPVerDesc.InnerText = xNode.InnerText;
                                            downKP.AppendChild(downKPVerDesc);
                                            break;
                                        case "FileList":
                                            XmlElement downFileList = downInfoDoc.CreateElement("FileList");
                                            downKP.AppendChild(downFileList);
                                            foreach (XmlNode fileNode in xNode.ChildNodes)
                                            {
                                                string fileName = "";
                                                string pPath = "";
                                                string crcValue = "";
                                                foreach (XmlNode chFileNode in fileNode.ChildNodes)
                                                {
                                                    name = chFileNode.Name;
                                                    switch (name)
                                                    {
                                                        case "FileName":
                                                            fileName = chFileNode.InnerText;
                                                            break;
                                                        case "RelativePath":
                                                            pPath = chFileNode.InnerText;
                                                            break;
                                                        case "CRCValue":
                                                            crcValue = chFileNode.InnerText;
                                                            break;
                                                    }
                                                }
                                                // Entries with a blank FileName are dropped and not
                                                // counted.
                                                if (!fileName.Trim().Equals(""))
                                                {
                                                    //文件是否存在判断
                                                    if (!upUtil.compareFileMD5(pPath, crcValue))
                                                    {

                                                        XmlElement downFileInfo = downInfoDoc.CreateElement("SoftFileInfo");
                                                        downFileList.AppendChild(downFileInfo);

                                                        XmlElement fnXmlElement = downInfoDoc.CreateElement("FileName");
                                                        fnXmlElement.InnerText = fileName;
                                                        downFileInfo.AppendChild(fnXmlElement);


                                                        XmlElement rpXmlElement = downInfoDoc.CreateElement("RelativePath");
                                                        rpXmlElement.InnerText = pPath;
                                                        downFileInfo.AppendChild(rpXmlElement);


                                                        XmlElement crcXmlElement = downInfoDoc.CreateElement("CRCValue");
                                                        crcXmlElement.InnerText = crcValue;
                                                        downFileInfo.AppendChild(crcXmlElement);

                                                        XmlElement distatus = downInfoDoc.CreateElement("DownStatus");
                                                        distatus.InnerText = "0";
                                                        downFileInfo.AppendChild(distatus);

                                                        totalFilesCount++;
                                                    }
                                                }
                                            }
                                            break;
                                    }
                                }
                            }
                            break;
                        // ZSJC gets the same treatment as KP but needs only a Version: entries are
                        // filtered by MD5 and added to the total the same way.
                        case "ZSJC":
                            XmlElement downZSJC = downInfoDoc.CreateElement("ZSJC");
                            eKPRJ.AppendChild(downZSJC);
                            if (doc.SelectSingleNode("KPRJ/ZSJC/Version") != null)
                            {
                                foreach (XmlNode xNode in node.ChildNodes)
                                {
                                    name = xNode.Name;
                                    switch (name)
                                    {
                                        case "Version":
                                            XmlElement zsjcVersion = downInfoDoc.CreateElement("Version");
                                            zsjcVersion.InnerText = xNode.InnerText;
                                            downZSJC.AppendChild(zsjcVersion);
                                            break;
                                        case "VerDesc":
                                            XmlElement zsjcVerDesc = downInfoDoc.CreateElement("VerDesc");
                                            zsjcVerDesc.InnerText = xNode.InnerText;
                                            downZSJC.AppendChild(zsjcVerDesc);
                                            break;
                                        case "FileList":
                                            XmlElement downFileList = downInfoDoc.CreateElement("FileList");
                                            downZSJC.AppendChild(downFileList);
                                            foreach (XmlNode fileNode in xNode.ChildNodes)
                                            {
                                                string fileName = "";
                                                string pPath = "";
                                                string crcValue = "";
                                                foreach (XmlNode chFileNode in fileNode.ChildNodes)
                                                {
                                                    name = chFileNode.Name;
                                                    switch (name)
                                                    {
                                                        case "FileName":
                                                            fileName = chFileNode.InnerText;
                                                            break;
                                                        case "RelativePath":
                                                            pPath = chFileNode.InnerText;
                                                            break;
                                                        case "CRCValue":
                                                            crcValue = chFileNode.InnerText;
                                                            break;
                                                    }
                                                }
                                                if (!fileName.Trim().Equals(""))
                                                {
                                                    //文件是否存在判断

                                                    if (!upUtil.compareFileMD5(pPath, crcValue))
                                                    {

                                                        XmlElement downFileInfo = downInfoDoc.CreateElement("SoftFileInfo");
                                                        downFileList.AppendChild(downFileInfo);

                                                        XmlElement fnXmlElement = downInfoDoc.CreateElement("FileName");
                                                        fnXmlElement.InnerText = fileName;
                                                        downFileInfo.AppendChild(fnXmlElement);


                                                        XmlElement rpXmlElement = downInfoDoc.CreateElement("RelativePath");
                                                        rpXmlElement.InnerText = pPath;
                                                        downFileInfo.AppendChild(rpXmlElement);


                                                        XmlElement crcXmlElement = downInfoDoc.CreateElement("CRCValue");
                                                        crcXmlElement.InnerText = crcValue;
                                                        downFileInfo.AppendChild(crcXmlElement);

                                                        XmlElement distatus = downInfoDoc.CreateElement("DownStatus");
                                                        distatus.InnerText = "0";
                                                        downFileInfo.AppendChild(distatus);
                                                        totalFilesCount++;
                                                    }
                                                }
                                            }

                                            break;
                                    }
                                }
                            }
                            break;
                        // DC needs only a Version. addFile is always true, so every non-blank DC
                        // entry is listed and counted without any MD5 check.
                        case "DC":
                            XmlElement downDC = downInfoDoc.CreateElement("DC");
                            eKPRJ.AppendChild(downDC);
                            if (doc.SelectSingleNode("KPRJ/DC/Version") != null)
                            {
                                foreach (XmlNode xNode in node.ChildNodes)
                                {
                                    name = xNode.Name;
                                    switch (name)
                                    {
                                        case "Version":
                                            XmlElement dcVer = downInfoDoc.CreateElement("Version");
                                            dcVer.InnerText = xNode.InnerText;
                                            downDC.AppendChild(dcVer);
                                            break;
                                        //版本描述节点
                                        case "VerDesc":
                                            XmlElement dcVerDesc = downInfoDoc.CreateElement("VerDesc");
                                            dcVerDesc.InnerText = xNode.InnerText;
                                            downDC.AppendChild(dcVerDesc);
                                            break;
                                        case "FileList":
                                            XmlElement downFileList = downInfoDoc.CreateElement("FileList");
                                            downDC.AppendChild(downFileList);
                                            foreach (XmlNode fileNode in xNode.ChildNodes)
                                            {
                                                bool addFile = true;
                                                string fileName = "";
                                                string pPath = "";
                                                string crcValue = "";
                                                foreach (XmlNode chFileNode in fileNode.ChildNodes)
                                                {
                                                    name = chFileNode.Name;
                                                    switch (name)
                                                    {
                                                        case "FileName":
                                                            fileName = chFileNode.InnerText;
                                                            break;
                                                        case "RelativePath":
                                                            pPath = chFileNode.InnerText;
                                                            break;
                                                        case "CRCValue":
                                                            crcValue = chFileNode.InnerText;
                                                            break;
                                                    }
                                                }
                                                if (!fileName.Trim().Equals(""))
                                                {
                                                    //下载时会检查md5

                                                    if (addFile)
                                                    {
                                                        XmlElement downFileInfo = downInfoDoc.CreateElement("SoftFileInfo");
                                                        downFileList.AppendChild(downFileInfo);

                                                        XmlElement fnXmlElement = downInfoDoc.CreateElement("FileName");
                                                        fnXmlElement.InnerText = fileName;
                                                        downFileInfo.AppendChild(fnXmlElement);


                                                        XmlElement rpXmlElement = downInfoDoc.CreateElement("RelativePath");
                                                        rpXmlElement.InnerText = pPath;
                                                        downFileInfo.AppendChild(rpXmlElement);


                                                        XmlElement crcXmlElement = downInfoDoc.CreateElement("CRCValue");
                                                        crcXmlElement.InnerText = crcValue;
                                                        downFileInfo.AppendChild(crcXmlElement);


                                                        XmlElement distatus = downInfoDoc.CreateElement("DownStatus");
                                                        distatus.InnerText = "0";
                                                        downFileInfo.AppendChild(distatus);

                                                        totalFilesCount++;
                                                    }

                                                }
                                              


                                            }

                                            break;
                                    }
                                }
                            }
                            break;

                        // These flags are recognised but not copied into the rebuilt file.
                        case "ShowWebFormFlag":
                            break;

                        case "testlogOpenFlag":
                            break;
                        //最近公告列表 
                        case "NoticeList":
                            foreach (XmlNode xNode in node.ChildNodes)
                            {
                                string title="", content="";
                                string noticeId="";
                                string startTime="", endTime="";
                                foreach (XmlNode xSubNode in xNode.ChildNodes)
                                {
                                    name = xSubNode.Name;
                                    switch (name)
                                    {
                                        case "NoticeID":
                                            noticeId = xSubNode.InnerText;
                                            break;
                                        case "NoticeTitle":
                                            title = xSubNode.InnerText;
                                            break;
                                        case "NoticeContent":
                                            content = xSubNode.InnerText;
                                            break;
                                        case "NoticeStartTime":
                                            startTime = xSubNode.InnerText;
                                            break;
                                        case "NoticeEndTime":
                                            endTime = xSubNode.InnerText;
                                            break;
                                        default:
                                            break;
                                    }
                                }

                            }
                            break;
                        //允许或禁止登陆系统
                        case "AllowLogin":
                            foreach (XmlNode xNode in node.ChildNodes)
                            {
                                name = xNode.Name;
                                switch (name)
                                {
                                    case "code":
                                        string code = xNode.InnerText;
                                        break;
                                    case "mess":
                                        string mess = xNode.InnerText;                                        
                                        break;
                                }
                            }
                            break;

                        default:
                            break;
                    }

                }
                // TotalFilesCount is always appended last, holding "0" or the number of entries
                // added across KP, ZSJC and DC.
                XmlElement downTotalFilesCount = downInfoDoc.CreateElement("TotalFilesCount");
                downTotalFilesCount.InnerText = "0";
                if (totalFilesCount > 0)
                {
                    downTotalFilesCount.InnerText = totalFilesCount.ToString();
                }
                eKPRJ.AppendChild(downTotalFilesCount);
                // The file is saved only when there is work to do. Otherwise it is deleted, which
                // makes the worker's existence check end the run; File.Delete does not throw for a
                // missing file.
                if (totalFilesCount > 0)
                {
                    upUtil.saveFile(UpdateBean.downloadInfoFileName, downInfoDoc.InnerXml);
                }
                else
                {
                    File.Delete(UpdateBean.downloadInfoFileName);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 结束开票助手相关进程
        /// </summary>
        private void kill51Pros()
        {
            // Every process name is passed twice, once bare and once with ".exe". A name that
            // matches nothing has no effect, and an error for one name does not stop the others.
            killProByName("C51CloudInvoiceProtect");//守护
            killProByName("C51CloudInvoiceProtect.exe");
            killProByName("C51InvoiceAssist");//本体
            killProByName("C51InvoiceAssist.exe");
            killProByName("C51CloudInvoiceAdapter");//适配器
            killProByName("C51CloudInvoiceAdapter.exe");
            killProByName("Assist");//适配器
            killProByName("Assist.exe");
            killProByName("C51InvoiceGuide");//引导页
            killProByName("C51InvoiceGuide.exe");
            killProByName("alritec_service_admin");//服务
            killProByName("alritec_service_admin.exe");
            killProByName("C51CefBrowser");
            killProByName("C51CefBrowser.exe");

            killProByName("C51Assist");//缓存
            killProByName("C51Assist.exe");
            killProByName("C51CloudInvoiceDA");//DA
            killProByName("C51CloudInvoiceDA.exe");

            killProByName("云开票助手");
            killProByName("云开票助手.exe");
        }

        /// <summary>
        /// 结束进程
        /// </summary>
        /// <param name="proName"></param>
        private void killProByName(string proName)
        {
            try
            {
                // Kill is called on every process with the given name and returns without waiting
                // for exit. If one Kill throws, the remaining processes of that name are skipped
                // and the error is logged.
                Process[] processes = System.Diagnostics.Process.GetProcessesByName(proName);
                if (processes != null && processes.Length != 0)
                {
                    foreach (Process p in processes)
                    {
                        p.Kill();
                    }
                }


            }
            catch (Exception p)
            {
                Log.LogError("killProByName error:" + p.ToString());
            }

        }



    }
}
