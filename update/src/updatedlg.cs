/*
 * Applies a downloaded update from the updatefiles folder under the program's base directory,
 * driven by the manifest downloadfile.xml. On load a BackgroundWorker runs beginInstall, which
 * checks every listed file's existence and CRC value, then sorts the files into per-destination
 * dictionaries. After stopping related processes it copies the KP files into the program folder
 * and runs the DC updater, waiting for it. It then shows the version notes and runs any extra
 * programs listed in a temp descriptor. Shared flags (isCheckXmlPass, kpUpScuess, dcUpScuess,
 * isRunMain) carry the outcome to the completion handler, which reports it, deletes download
 * files, relaunches the main program and closes the form.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Diagnostics;
using System.Xml;
using System.IO;
using System.ComponentModel;
using System.Drawing;


namespace update
{
    public partial class UpdateDlg : Form
    {
        /// <summary>
        /// Drag state for the borderless form: the mouse's screen position and the form location
        /// recorded at the left-button press on the title label.
        /// </summary>
        private bool isMouseDown = false;//设置窗体为催托动状态  
        private Point formPosition;
        private Point mousePoint;

        //保存软件层待升级文件列表，以文件名为键，相对路径为值。
        private Dictionary<string, string> dictKPFiles = new Dictionary<string, string>();
        //保存底层待升级文件列表，以文件名为键，相对路径为值。
        private Dictionary<string, string> dictDCFiles = new Dictionary<string, string>();

        /// <summary>
        /// Files whose relative path starts with "system", keyed by the path with its first 7
        /// characters (the "system" prefix and one separator) removed.
        /// </summary>
        private Dictionary<string, string> dictCertFiles = new Dictionary<string, string>();

        /// <summary>
        /// Files whose relative path starts with "temp", keyed by the path without its first 5
        /// characters; initThirdSoft only checks that this is non-empty.
        /// </summary>
        private Dictionary<string, string> dictThirdFiles = new Dictionary<string, string>();


        /// <summary>
        /// Outcome flags, both starting true; runProcess clears dcUpScuess when a waited-for
        /// program fails, and the completion handler reads kpUpScuess.
        /// </summary>
        bool dcUpScuess = true;
        bool kpUpScuess = true;

        /// <summary>
        /// Created and started in UpdateDlg_Load; the null check there means the work is started at
        /// most once per form.
        /// </summary>
        private System.ComponentModel.BackgroundWorker worker = null;
        string rootKPPath = "";
        UpdateUtil upUtil = new UpdateUtil();

        /// <summary>
        /// KP version and description from the manifest, shown in VerDesc and sent with the success
        /// report.
        /// </summary>
        string currentVer = "";
        string verInfoKP=string.Empty;

        /// <summary>
        /// DC version, set only when the manifest has a KP/DC/Version node, so it stays empty
        /// otherwise.
        /// </summary>
        string currentVerDC = "";
        string verInfoDC = string.Empty;

        string unUpdateKpVersion = "";

        public UpdateDlg()
        {
            InitializeComponent();
            // Base directory with its trailing backslash removed, so every path below appends its
            // own "\\" separator.
            rootKPPath = System.AppDomain.CurrentDomain.BaseDirectory.TrimEnd(new char[] { '\\' });
        }


        /// <summary>
        /// First startup argument; it is logged, checked by UpdateUtil.isSilentArgument to hide the
        /// form, and passed to VerDesc.
        /// </summary>
        string str_qdcs="";

        public UpdateDlg(string[] args)
        {
            InitializeComponent();
            // This constructor needs at least one argument; an empty array throws
            // IndexOutOfRangeException here.
            str_qdcs = args[0];

            Log.LogDebug("update启动参数" + str_qdcs);

            rootKPPath = System.AppDomain.CurrentDomain.BaseDirectory.TrimEnd(new char[] { '\\' });

        }
        /// <summary>
        /// Set to false when either manifest check fails; the completion handler then reports
        /// failure and deletes the whole updatefiles folder.
        /// </summary>
        bool isCheckXmlPass = true;

        /// <summary>
        /// 改变提示文字
        /// </summary>
        /// <param name="tips"></param>
        private void changeTips(string tips)
        {
            // Null, empty or whitespace-only text is ignored so the label keeps its previous
            // message.
            if (tips == null || tips.Trim() == "")
            {
                return;
            }

            // beginInstall calls this from the worker thread, so the assignment is marshalled to
            // the UI thread with Invoke, which blocks until the label has been updated.
            this.lbMSG.Invoke(new EventHandler(delegate
            {
                this.lbMSG.Text = tips;
            }));


        }

        /// <summary>
        /// 分析下载信息
        /// </summary>
        /// <returns></returns>
        private string analasysDownloadInfo()
        {

            // Returns "2" only when the manifest exists, its DownloadStatus is "2", and every KP
            // and DC file exists with a matching CRC; otherwise returns "". As a side effect it
            // fills the file dictionaries and records each file's check result in the manifest.
            string xmlDownloadStatus = "";
            //文件是否下载成功检测
            bool isFileCanUpdate = true;
            string downUpdatePath = rootKPPath + "\\updatefiles";

            string xmlFullPath = downUpdatePath + "\\downloadfile.xml";


            if (!File.Exists(xmlFullPath))
            {
                Log.LogDebug("XML不存在");
                return xmlDownloadStatus;
            }

            try
            {


                XmlDocument xmldoc = new XmlDocument();
                // Setting XmlResolver to null stops the parser from resolving external DTDs or
                // entities while loading the manifest.
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(upUtil.getFileContent(xmlFullPath));


                XmlNode xnDownloadStatus = xmldoc.SelectSingleNode("KPRJ/DownloadStatus");

                // Anything other than "2", or a missing node, ends the check with an empty result
                // before any file is examined.
                if (xnDownloadStatus == null || !xnDownloadStatus.InnerText.Equals("2"))
                {
                    Log.LogDebug("xnDownloadStatus：不是2");
                    return xmlDownloadStatus;
                }

                //开票软件升级信息
                string version = "";

                XmlNode xnVersion = xmldoc.SelectSingleNode("KPRJ/KP/Version");
                if (xnVersion != null)
                {
                    version = xnVersion.InnerText;
                }
                XmlNode xnVerDesc = xmldoc.SelectSingleNode("KPRJ/KP/VerDesc");
                if (xnVerDesc != null)
                {
                    verInfoKP= xnVerDesc.InnerText;
                }

                currentVer = version;

                XmlNode xnSavePosition = xmldoc.SelectSingleNode("KPRJ/SavePosition");


                XmlNode xnFileList = xmldoc.SelectSingleNode("KPRJ/KP/FileList");
                if (xnFileList != null)
                {
                    //遍历各个文件信息
                    foreach (XmlNode node in xnFileList)
                    {

                        // Each FileList child describes one file; child elements that are absent
                        // leave the matching value as an empty string.
                        bool isOneFileCanUpdate = true;

                        string fileName = "";

                        string relativePath = "";

                        string md5 = "";

                        string downStatus = "";

                        foreach (XmlNode fileNode in node.ChildNodes)
                        {

                            switch (fileNode.Name)
                            {
                                case "FileName":
                                    fileName = fileNode.InnerText;
                                    break;
                                case "RelativePath":
                                    relativePath = fileNode.InnerText;
                                    break;
                                case "CRCValue":
                                    md5 = fileNode.InnerText;
                                    break;
                                case "DownStatus":
                                    downStatus = fileNode.InnerText;
                                    break;

                                default:
                                    break;
                            }
                        }

                        // KP files live under updatefiles\KP, joined with the manifest's relative
                        // path.
                        string filePath = downUpdatePath + "\\KP\\" + relativePath;

                        //检测此文件是否已经下载   //校验值是否一致   //状态是否正常 
                        if (!File.Exists(filePath))
                        {
                            // A missing file has its manifest entry set to "0" on disk; the
                            // DownloadStatus "1" is set only on this in-memory document, which
                            // this method never saves.
                            changeDownloadNodeStatus("KP", relativePath, "0");
                            xnDownloadStatus.InnerText = "1";
                            isOneFileCanUpdate = false;
                        }
                        else
                        {
                            // A file whose CRC value does not match is deleted and its entry reset
                            // to "0", so a later check finds it missing.
                            if (!upUtil.compareFileCRC(filePath, md5))
                            {
                                File.Delete(filePath);
                                changeDownloadNodeStatus("KP", relativePath, "0");
                                xnDownloadStatus.InnerText = "1";
                                isOneFileCanUpdate = false;
                            }
                            else
                            {
                                isOneFileCanUpdate = true;

                                // A verified file's entry is rewritten to "2" only when it holds
                                // another value, which saves a file write per file already marked.
                                if (downStatus != "2")
                                {
                                    changeDownloadNodeStatus("KP", relativePath, "2");
                                }
                            }

                        }
                        //可更新要升级的文件加入集合
                        if (isOneFileCanUpdate)
                        {
                            Log.LogDebug("relativePath:" + relativePath);
                            // Routes by prefix, e.g. "system\a.cer" becomes key "a.cer" in
                            // dictCertFiles, "temp\setup.exe" becomes "setup.exe" in
                            // dictThirdFiles, and "app\main.dll" stays whole in dictKPFiles.
                            if (relativePath.StartsWith("system"))
                            {
                                dictCertFiles.Add(relativePath.Substring(7), fileName);
                            }
                            else
                            {
                                if (relativePath.StartsWith("temp"))
                                {

                                    dictThirdFiles.Add(relativePath.Substring(5), fileName);
                                }
                                else
                                {
                                    // Dictionary.Add throws on a duplicate key; the outer catch
                                    // then logs it and the method returns "".
                                    dictKPFiles.Add(relativePath, fileName);
                                }
                            
                            }

                        }
                        else
                        {
                            // One bad file makes the whole result empty, but the loop still checks
                            // and marks the remaining files.
                            isFileCanUpdate = false;
                        }


                    }//endofforeach
                }



                //连接器信息
                version = "";



                // DC data is read the same way; version is cleared above so a missing DC version
                // does not keep the KP value.
                XmlNode xnDCVersion = xmldoc.SelectSingleNode("KPRJ/DC/Version");
                if (xnDCVersion != null)
                {
                    version = xnDCVersion.InnerText;

                    currentVerDC = version;
                }
                XmlNode xnVerDCDesc = xmldoc.SelectSingleNode("KPRJ/DC/VerDesc");
                if (xnVerDCDesc != null)
                {
                    verInfoDC= xnVerDCDesc.InnerText;
                }

                


                // DC files get the same existence and CRC checks, under updatefiles\DC, without
                // prefix routing.
                XmlNode xnDCFileList = xmldoc.SelectSingleNode("KPRJ/DC/FileList");
                if (xnDCFileList != null)
                {

                    foreach (XmlNode node in xnDCFileList)
                    {

                        bool isOneFileCanUpdate = true;

                        string fileName = "";

                        string relativePath = "";

                        string md5 = "";

                        string downStatus = "";

                        foreach (XmlNode fileNode in node.ChildNodes)
                        {

                            switch (fileNode.Name)
                            {
                                case "FileName":
                                    fileName = fileNode.InnerText;
                                    break;
                                case "RelativePath":
                                    relativePath = fileNode.InnerText;
                                    break;
                                case "CRCValue":
                                    md5 = fileNode.InnerText;
                                    break;
                                case "DownStatus":
                                    downStatus = fileNode.InnerText;
                                    break;

                                default:
                                    break;
                            }
                        }

                        string filePath = downUpdatePath + "\\DC\\" + relativePath;



                        //检测此文件是否已经下载   //校验值是否一致   //状态是否正常 
                        if (!File.Exists(filePath))
                        {
                            changeDownloadNodeStatus("DC", relativePath, "0");
                            xnDownloadStatus.InnerText = "1";
                            isOneFileCanUpdate = false;
                        }
                        else
                        {
                            if (!upUtil.compareFileCRC(filePath, md5))
                            {
                                File.Delete(filePath);
                                changeDownloadNodeStatus("DC", relativePath, "0");
                                xnDownloadStatus.InnerText = "1";
                                isOneFileCanUpdate = false;
                            }
                            else
                            {
                                isOneFileCanUpdate = true;

                                if (downStatus != "2")
                                {
                                    changeDownloadNodeStatus("DC", relativePath, "2");
                                }
                            }

                        }


                        //可更新要升级的文件加入集合
                        if (isOneFileCanUpdate)
                        {
                            // Values are the manifest FileName, which updateDC compares with
                            // "OnlineUpdate.exe".
                            dictDCFiles.Add(relativePath, fileName);
                        }
                        else
                        {
                            isFileCanUpdate = false;
                        }

                    }//endofforeach

                }



                // A failed check writes DownloadStatus "1" to the manifest file through
                // chaneDownloadInfoStatus before returning "".
                if (!isFileCanUpdate)
                {

                    chaneDownloadInfoStatus("1");
                    Log.LogDebug("xnDownloadStatus2：不是2");
                    return xmlDownloadStatus;
                }
                // Every file passed, so the node still holds the "2" checked above.
                xmlDownloadStatus = xnDownloadStatus.InnerText;//DownloadStatus=2
                
            }
            catch (Exception ex)
            {
                // Any parse, I/O or duplicate-key error yields "", which beginInstall treats as a
                // failed check.
                Log.LogError("analasysDownloadInfo error:" + ex.ToString());
                xmlDownloadStatus = "";

            }

            return xmlDownloadStatus;
        }

        /// <summary>
        /// 改变下载状态
        /// </summary>
        /// <param name="node">DC或KP </param>
        /// <param name="fileName">相对路径</param>
        /// <param name="status">新状态</param>
        private void changeDownloadNodeStatus(string node, string fileName, string status)
        {
            // Reloads the manifest from disk, finds the first entry under KPRJ/<node>/FileList
            // whose RelativePath equals fileName, sets its DownStatus and saves the whole
            // document; no match means no write.
            string path = rootKPPath + "\\updatefiles" + "\\downloadfile.xml";

            if (!File.Exists(path))
            {

                return;
            }
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(upUtil.getFileContent(path));

                string xnFileListPath = "KPRJ/" + node + "/FileList";

                XmlNode xnFileList = xmldoc.SelectSingleNode(xnFileListPath);

                if (xnFileList == null)
                {
                    return;
                }

                foreach (XmlNode softNode in xnFileList.ChildNodes)
                {

                    string curFileName = "";
                    XmlNode xnDownStatus = null;
                    foreach (XmlNode fileNode in softNode.ChildNodes)
                    {

                        switch (fileNode.Name)
                        {
                            case "RelativePath":
                                curFileName = fileNode.InnerText;
                                break;
                            case "DownStatus":
                                xnDownStatus = fileNode;
                                break;

                            default:
                                break;
                        }
                    }
                    if (xnDownStatus != null && curFileName.Equals(fileName))
                    {
                        xnDownStatus.InnerText = status;
                        // Each call saves immediately, so every status change costs a full read
                        // and write of the manifest.
                        upUtil.saveFile(path, xmldoc.InnerXml);
                        break;
                    }
                }
            }
            catch (Exception es)
            {
                Log.LogError(es.ToString());
            }


        }


        /// <summary>
        /// 更新软件
        /// </summary>
        /// <param name="destPath">路径不带’\\’</param>
        private void updateKP(string destPath, bool IsCopyUpdate=false)
        {

            // Copies verified KP files into destPath; an empty dictionary returns at once, so
            // nothing is copied.
            if (dictKPFiles.Count < 1)
            {
                return;
            }
            try
            {

                foreach (var item in dictKPFiles)
                {
                    string file = rootKPPath + "\\updatefiles\\KP\\" + item.Key;
                    if (!File.Exists(file))
                    {
                        continue;
                    }

                    // Only keys starting with "app" are copied; other KP files stay in the
                    // download folder.
                    if (!item.Key.StartsWith("app"))
                    {
                        continue;
                    }

                    // A key containing "update.exe" is copied only when IsCopyUpdate is true;
                    // beginInstall uses the default false.
                    if (item.Key.Contains("update.exe") && !IsCopyUpdate)
                    {


                        continue;
                    }


                    // Substring(4) drops "app" and its separator, e.g. key "app\bin\a.dll" with
                    // destPath "C:\Prog" gives "C:\Prog\bin\a.dll".
                    string NewFilefullPath = destPath + "\\" + item.Key.Substring(4);
                    // Targets that resolve outside destPath, such as through "..", are logged and
                    // skipped.
                    if (!isInsideFolder(destPath, NewFilefullPath))
                    {
                        Log.LogError("updateKP skip path:" + item.Key);
                        continue;
                    }
                    if (!Directory.Exists(Path.GetDirectoryName(NewFilefullPath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(NewFilefullPath));
                    }

                    // Existing files are overwritten; files already copied stay in place if a
                    // later copy throws.
                    File.Copy(file, NewFilefullPath, true);

                }
            }
            catch (Exception ex)
            {
                // The failure is recorded and rethrown so beginInstall stops with its failure
                // message.
                kpUpScuess = false;

                Log.LogError("updateKP  error:" + ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// 判断路径是否位于指定文件夹内
        /// </summary>
        private static bool isInsideFolder(string baseFolder, string fullPath)
        {
            // Both paths go through Path.GetFullPath and the base gets one trailing separator, so
            // base "C:\App" accepts "C:\App\x.dll" but rejects "C:\AppX\y.dll" and
            // "C:\App\..\z.dll"; the comparison ignores case.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            return Path.GetFullPath(fullPath).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 执行底层更新工具
        /// </summary>
        private void updateDC()
        {
            // Runs only the first DC entry named "OnlineUpdate.exe" that exists, waiting for it so
            // its exit code can set dcUpScuess; other DC files are not copied here.
            if (dictDCFiles.Count < 1)
            {
                Log.LogDebug("底层无更新");
                return;
            }
            try
            {

                foreach (var item in dictDCFiles)
                {
                    string key = rootKPPath + "\\updatefiles\\DC\\" + item.Key;
                    if (item.Value.Equals("OnlineUpdate.exe") && File.Exists(key))
                    {
                        runProcess(key, true);
                        break;
                    }

                }
            }
            catch (Exception ex)
            {

                Log.LogError("updateDC  error:" + ex.ToString());
                throw;
            }
        }


        /// <summary>
        /// 根据配置杀进程
        /// </summary>
        private void killKPProcessByConfig()
        {

            // Stops two named processes, then every name listed in pro.txt in the base directory;
            // a missing pro.txt throws and is caught below.
            try
            {

                //手机连接助手进程、更新进程
                killProByName("51易开票");
                killProByName("download");




                //按配置文件杀进程
                string[] proNames = File.ReadAllLines(rootKPPath + "\\pro.txt");
                // Each name is tried as written and, when it ends in ".exe", again without the
                // extension, since process names carry no extension; e.g. "tool.exe" is also tried
                // as "tool".
                foreach (var proName in proNames)
                {

                    Process[] pro = Process.GetProcessesByName(proName);
                    if (pro != null && pro.Length > 0)
                    {
                        Log.LogDebug("杀进程：" + proName);
                        foreach (Process item in pro)
                        {
                            item.Kill();
                        }

                    }

                    if (proName.EndsWith(".exe"))
                    {
                        pro = Process.GetProcessesByName(proName.Substring(0, proName.LastIndexOf(".exe")));
                        if (pro != null && pro.Length > 0)
                        {
                            Log.LogDebug("杀进程：" + proName.Substring(0, proName.LastIndexOf(".exe")));
                            foreach (Process item in pro)
                            {
                                item.Kill();
                            }


                        }
                    }
                    
                }
            }
            catch (Exception ex)
            {
                Log.LogError("killKPProcess error:" + ex.ToString());
            }
        }


        /// <summary>
        /// Stops a fixed set of processes, each tried with and without ".exe", then any names
        /// listed in kp.ini; killProByName catches every error, so one failure does not stop the
        /// rest.
        /// </summary>
        void kill51Pros()
        {
            killProByName("C51CloudInvoiceProtect");
            killProByName("C51CloudInvoiceProtect.exe");

            killProByName("C51InvoiceAssist");
            killProByName("C51InvoiceAssist.exe");

            killProByName("C51CloudInvoiceAdapter");
            killProByName("C51CloudInvoiceAdapter.exe");

            killProByName("Assist");
            killProByName("Assist.exe");

            killProByName("C51InvoiceGuide");
            killProByName("C51InvoiceGuide.exe");

            killProByName("aisino_service_admin");
            killProByName("aisino_service_admin.exe");



            killProByName("C51CefBrowser");
            killProByName("C51CefBrowser.exe");


            killProByName("云开票助手");
            killProByName("云开票助手.exe");

            killProByName("CloudInvoiceAdapterService");
            killProByName("CloudInvoiceAdapterService.exe");

            killProByName("C51Assist");
            killProByName("C51Assist.exe");


            killProByName("C51CloudInvoiceDA");
            killProByName("C51CloudInvoiceDA.exe");



            // Names in kp.ini without ".exe" are also tried with it added, mirroring the fixed
            // list above.
            if (File.Exists(rootKPPath + "\\kp.ini"))
            {
                string[] proNames = File.ReadAllLines(rootKPPath + "\\kp.ini");
                foreach (var proName in proNames)
                {
                    killProByName(proName);
                    if (!proName.EndsWith(".exe"))
                    {
                        killProByName(proName + ".exe");
                    }



                }
            }
        }



        /// <summary>
        /// 根据进程名杀进程(不带.exe)
        /// </summary>
        private void killProByName(string proName)
        {

            // GetProcessesByName matches names without extension, so a name ending in ".exe"
            // normally matches nothing; exceptions from lookup or Kill are logged and swallowed.
            try
            {
                Process[] pro = Process.GetProcessesByName(proName);
                if (pro != null && pro.Length > 0)
                {
                    foreach (Process item in pro)
                    {

                        item.Kill();
                    }

                }
            }
            catch (Exception ex)
            {
                Log.LogError("killProByName error:" + ex.ToString());
            }
        }


        /// <summary>
        /// 文件夹整个拷贝 目标文件夹存在的话 会合并到目标文件夹中
        /// </summary>
        private void deepCopy(string srcFolder, string destFolder)
        {

            // Recursively merges srcFolder into destFolder, overwriting same-named files; a
            // missing source returns without change, and an error is logged and stops copying at
            // that level.
            if (!Directory.Exists(srcFolder))
            {
                return;
            }
            try
            {
                if (!Directory.Exists(destFolder))
                {
                    Directory.CreateDirectory(destFolder);
                }

                string[] fileList = Directory.GetFiles(srcFolder);
                if (fileList != null && fileList.Length > 0)
                {
                    foreach (string item in fileList)
                    {
                        File.Copy(item, destFolder + "\\" + Path.GetFileName(item), true);
                    }
                }
                string[] dirList = Directory.GetDirectories(srcFolder);
                if (dirList != null && dirList.Length > 0)
                {
                    foreach (string item in dirList)
                    {
                        // Subfolders whose path contains ".svn" are skipped; others are copied
                        // under the name after their last backslash.
                        if (!item.Contains(".svn"))
                        {

                            deepCopy(item, destFolder + "\\" + item.Substring(item.LastIndexOf("\\") + 1));
                        }
                    }
                }


            }
            catch (Exception ex)
            {

                Log.LogError("deepCopy  error:" + ex.ToString());
            }
        }



        /// <summary>
        /// 执行指定程序
        /// </summary>
        /// <param name="fileFullName">完整路径</param>
        /// <param name="waitForExit">是否等待程序运行完毕</param>
        private void runProcess(string fileFullName, bool waitForExit)
        {
            // A null or missing file returns without logging or touching dcUpScuess.
            if (fileFullName == null || !File.Exists(fileFullName))
            {
                return;
            }

            Log.LogDebug("runProcess:" + fileFullName + "  waitForExit:" + waitForExit.ToString());

            try
            {
                // Disposing the Process object does not stop the started program, so programs run
                // without waiting keep running after this returns.
                using (Process pro = new Process())
                {
                    pro.StartInfo.FileName = fileFullName;

                    pro.StartInfo.CreateNoWindow = true;
                    pro.StartInfo.ErrorDialog = false;

                    pro.StartInfo.RedirectStandardError = false;
                    pro.StartInfo.RedirectStandardOutput = false;
                    pro.StartInfo.RedirectStandardInput = false;
                    pro.Start();
                    // Only a waited-for run affects dcUpScuess: a nonzero exit code here, or any
                    // exception in the catch below, clears it.
                    if (waitForExit)
                    {
                        pro.WaitForExit();
                        if (pro.ExitCode != 0) dcUpScuess = false;
                        Log.LogDebug("runProcess   exitcode:" + pro.ExitCode);
                    }
                }

            }
            catch (Exception ex)
            {
                if (waitForExit) dcUpScuess = false;
                Log.LogError("runProcess  error:" + ex.ToString());
            }

            Log.LogDebug("runProcess over");
        }



        bool isRunMain = true;
        /// <summary>
        /// 启动开票软件主程序
        /// </summary>
        private void runKPMainProcess()
        {

            // isRunMain is cleared when the temp descriptor sets runMain to "0"; then the main
            // program is not relaunched.
            if (!isRunMain)
            {
                return;
            }
            string filePath = rootKPPath + "\\C51InvoiceAssist.exe";
            Log.LogDebug("云开票助手：" + filePath);

            // No second copy is started if a process with that name is already running.
            if (Process.GetProcessesByName("C51InvoiceAssist").Length != 0)
            {
                Log.LogDebug("云开票助手进程已经存在!");
                return;
            }

            if (File.Exists(filePath))
            {
                Log.LogDebug("云开票助手");
                runProcess(filePath, false);
            }
        }

        /// <summary>
        /// 修改下载后的状态
        /// </summary>
        /// <param name="status"></param>
        private void chaneDownloadInfoStatus(string status)
        {

            // Sets the top-level DownloadStatus in the manifest and saves it; a missing file or
            // node leaves it unchanged. Called with "1" after a failed check and "3" after
            // installing.
            string path = rootKPPath + "\\updatefiles" + "\\downloadfile.xml";

            if (!File.Exists(path))
            {

                return;
            }
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(upUtil.getFileContent(path));

                XmlNode xnDownloadStatus = xmldoc.SelectSingleNode("KPRJ/DownloadStatus");

                if (xnDownloadStatus == null)
                {
                    return;
                }

                xnDownloadStatus.InnerText = status;
                upUtil.saveFile(path, xmldoc.InnerXml);
            }
            catch (Exception es)
            {
                Log.LogError(es.ToString());
            }


        }


        /// <summary>
        /// 执行升级
        /// </summary>
        private void beginInstall()
        {
            // Runs on the worker thread: check, show the form, recheck, stop processes, copy KP,
            // run DC, mark the manifest "3", show notes, then run extra programs. Every early
            // return leaves the flags for the completion handler to act on.
            try
            {
                System.Threading.Thread.Sleep(1000);
                changeTips("正在检验更新文件...");

                Log.LogDebug("分析下载结果");

                // The first pass decides whether anything is ready; a failure here keeps the form
                // hidden.
                if (analasysDownloadInfo() != "2")
                {
                    isCheckXmlPass = false;
                    Log.LogDebug("第一次校验文件：不通过");
                    return;
                }

                // With nothing to install the flags keep their initial true values, so the
                // completion handler takes its success path.
                if (dictKPFiles.Count < 1 && dictDCFiles.Count < 1)
                {
                    Log.LogDebug("需要下载文件为0");
                    return;
                }

                // The form was hidden in UpdateDlg_Shown and becomes visible only when there is
                // work to do.
                this.Invoke(new EventHandler(delegate
                {
                    this.Visible = true;
                }));

                isUserCancel = false;
                // The dictionaries are cleared before the second pass because Dictionary.Add would
                // throw on the keys the first pass already added.
                dictKPFiles.Clear();
                dictDCFiles.Clear();
                dictCertFiles.Clear();
                dictThirdFiles.Clear();

                if (analasysDownloadInfo() != "2")
                {
                    isCheckXmlPass = false;
                    Log.LogDebug("第二次校验文件：不通过");
                    return;
                }




                Log.LogDebug("正在关闭相关进程...");
                changeTips("正在关闭相关进程...");
                // Stopped before copying, since a running program can hold its files open and make
                // File.Copy fail.
                kill51Pros();



                changeTips("正在更新软件...");
                Log.LogDebug("正在更新软件");
                System.Threading.Thread.Sleep(3000);
                try
                {
                    // A copy failure sets kpUpScuess false and returns before DC runs and before
                    // the manifest is marked "3".
                    updateKP(rootKPPath);

                }
                catch (Exception ex)
                {
                    kpUpScuess = false;
                    changeTips("软件更新失败，请重试...");
                    Log.LogError("软件更新失败" + ex.Message);
                    return;
                }

                Log.LogDebug("更新dc");
                try
                {
                    // A nonzero DC exit code only shows a message and goes on; only an exception
                    // returns.
                    updateDC();
                    if (!dcUpScuess)
                    {
                        changeTips("底层更新失败，请重试...");
                        Log.LogError("执行底层升级工具升级底层失败");
                    }

                }
                catch (Exception ex)
                {
                    changeTips("底层更新失败，请重试...");
                    Log.LogError("底层更新失败" + ex.Message);
                    return;
                }

                //底层 软件更新成功时
                chaneDownloadInfoStatus("3");
                // Reached after the KP copy succeeded, so the success flag is reset even if DC
                // failed; DC failure is passed to VerDesc instead.
                kpUpScuess = true;


                this.Invoke(new EventHandler(delegate
                {
                    // TopMost is turned off while VerDesc is open so the modal notes window is not
                    // kept behind this form.
                    TopMost = false;
                }));

                VerDesc newDesc = new VerDesc(dcUpScuess,str_qdcs); 

                newDesc.setUpDesc(currentVer, verInfoKP, currentVerDC, verInfoDC);
                // ShowDialog blocks the worker thread until the notes window is closed, delaying
                // the completion handler.
                newDesc.ShowDialog();


                this.Invoke(new EventHandler(delegate
                {
                    TopMost = true;
                }));


                // Extra programs run only when the temp folder, its UpdateDesc.xml and at least
                // one temp entry exist.
                if (initThirdSoft())
                {
                    updateThirdSoft();
                }
            }
            catch (Exception ex)
            {
                // Any uncaught error marks the run as failed for the completion handler.
                Log.LogError(ex.ToString());
                kpUpScuess = false;
            }



        }



        /// <summary>
        /// Runs on a thread-pool thread; all UI changes inside beginInstall go through Invoke.
        /// </summary>
        private void backGroundWork_doWork(object obj, DoWorkEventArgs e)
        {
            beginInstall();
        }
        private void backGroundWork_ProgressChanged(object obj, ProgressChangedEventArgs e)
        {

        }
        bool isUserCancel = false;
        /// <summary>
        /// Raised on the UI thread that started the worker, so controls are used directly here.
        /// </summary>
        private void backGroundWork_RunWorkComplete(object obj, RunWorkerCompletedEventArgs e)
        {
            string downUpdatePath = rootKPPath + "\\updatefiles";
            string xmlFullPath = downUpdatePath + "\\downloadfile.xml";

            // A cancel removes the manifest and the cf file, then closes without reporting or
            // relaunching.
            if (isUserCancel)
            {
                System.IO.File.Delete(xmlFullPath);

                System.IO.File.Delete(downUpdatePath + "\\cf");

                this.Close();
                return;
            }
            try
            {

                //本地校验XML也通过，下载成功等
                if (isCheckXmlPass && kpUpScuess)
                {
                    //上报升级成功
                    SendStatus s = new SendStatus();
                    // Reports success with both versions, then waits one second before deleting
                    // the download folder.
                    s.beginAction(REPORTSTATUS.UpdateSucc, currentVer,currentVerDC);
                    System.Threading.Thread.Sleep(1000);
                    System.IO.File.Delete(xmlFullPath);

                    System.IO.File.Delete(downUpdatePath + "\\cf");

                    // Deletes the whole updatefiles folder recursively, including every downloaded
                    // file.
                    System.IO.Directory.Delete(downUpdatePath, true);


                }
                else
                {
                    // The form is hidden first so only the failure message box stays on screen.
                    this.Visible = false;
                    MessageBox.Show("升级失败，请稍后再试！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Hand);

                    //校验不成功删除
                    if (!isCheckXmlPass)
                    {

                        // Downloaded files are removed only when the manifest check failed; after
                        // a failed install they are kept and only the manifest and cf file go.
                        System.IO.Directory.Delete(downUpdatePath, true);
                    }
                    System.IO.File.Delete(xmlFullPath);

                    System.IO.File.Delete(downUpdatePath + "\\cf");
                }
            }
            catch (Exception ex)
            {
                Log.LogError("删除更新文件出错:" + ex.Message);
            }


            // The main program is relaunched after success or failure unless runMain was set to
            // "0".
            if (isRunMain)
            {


                lbMSG.Text = "准备启动软件...";

                runKPMainProcess();
            }


            // Closing here ends the dialog whether or not the relaunch ran.
            this.Close();

        }
 
        private void UpdateDlg_Load(object sender, EventArgs e)
        {
            // The worker starts before the form is first shown, and UpdateDlg_Shown hides the form
            // until beginInstall decides there is work.
            if (worker == null)
            {
                worker = new System.ComponentModel.BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler(backGroundWork_doWork);
                worker.ProgressChanged += new ProgressChangedEventHandler(backGroundWork_ProgressChanged);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backGroundWork_RunWorkComplete);
                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = true;
                worker.RunWorkerAsync();
            }

            // In silent mode the form is fully transparent and kept off the taskbar, so even the
            // later Visible = true shows nothing.
            if (UpdateUtil.isSilentArgument(str_qdcs))
            {
                this.ShowInTaskbar = false;
                this.Opacity = 0;
            }
         

        

        
        }

        /// <summary>
        /// The form has no border, so the title label acts as the drag handle; the press records
        /// the start positions.
        /// </summary>
        private void label1_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                isMouseDown = true;
                mousePoint = Control.MousePosition;
                formPosition = this.Location;
            }
        }

        private void label1_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                isMouseDown = false;
            }
        }

        private void label1_MouseMove(object sender, MouseEventArgs e)
        {
            if (isMouseDown)
            {
                //设置xy增量

                int addX = 0;
                int addY = 0;
                Point curr = Control.MousePosition;

                addX = curr.X - mousePoint.X;
                addY = curr.Y - mousePoint.Y;

                // The form moves by the cursor's offset from the press, e.g. form at (200,50),
                // press at (100,100), cursor now at (130,90) gives (230,40).
                this.Location = new Point(formPosition.X + addX, formPosition.Y + addY);

            }

        }

        /// <summary>
        /// Hides the form as soon as it appears; beginInstall shows it again only when there is
        /// something to install.
        /// </summary>
        private void UpdateDlg_Shown(object sender, EventArgs e)
        {
            this.Visible = false;
        }

        /// <summary>
        /// True only when updatefiles\KP\temp exists, holds UpdateDesc.xml, and the last check
        /// collected at least one temp entry.
        /// </summary>
        bool initThirdSoft()
        {
            if (!Directory.Exists(rootKPPath + "\\updatefiles\\KP\\temp")) { return false; }
            if (!File.Exists(rootKPPath + "\\updatefiles\\KP\\temp\\" + "UpdateDesc.xml")) { return false; }
            if (dictThirdFiles.Count < 1) { return false; }
            else return true;



        }


        /// <summary>
        /// Reads UpdateDesc.xml from the temp folder: runMain "0" clears isRunMain, and the
        /// ExecFilesBegin then ExecFilesEnd children name programs to start.
        /// </summary>
        void updateThirdSoft()
        {

            try
            {

                string tempFile = rootKPPath + "\\updatefiles\\KP\\temp\\" + "UpdateDesc.xml";
                if (!File.Exists(tempFile))
                {

                    return;
                }
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(tempFile);

                // Any value other than "0", or a missing node, leaves the relaunch enabled.
                XmlNode runMainNode = doc.SelectSingleNode("Configuration/runMain");
                if (runMainNode != null)
                {
                    if (runMainNode.InnerText == "0")
                    {
                        isRunMain = false;
                    }
                }

                XmlNode firstExecNode = doc.SelectSingleNode("Configuration/ExecFilesBegin");
                if (firstExecNode != null)
                {
                    foreach (XmlNode node in firstExecNode)
                    {
                        // Text up to the first backslash is dropped, e.g. "temp\setup.exe" becomes
                        // temp\setup.exe under updatefiles\KP; text without a backslash is used
                        // whole, since IndexOf returns -1.
                        string execName = rootKPPath + "\\updatefiles\\KP\\temp\\" + node.InnerText.Substring(node.InnerText.IndexOf('\\') + 1);
                        if (!isInsideFolder(rootKPPath + "\\updatefiles\\KP\\temp", execName))
                        {
                            Log.LogError("updateThirdSoft skip path:" + node.InnerText);
                            continue;
                        }
                        runProcess(execName, false);


                    }
                }

                // Both groups start without waiting, so Begin and End only order the launches and
                // neither waits for the other to finish.
                XmlNode lastExecNode = doc.SelectSingleNode("Configuration/ExecFilesEnd");
                if (lastExecNode != null)
                {
                    foreach (XmlNode node in lastExecNode)
                    {

                        string execName = rootKPPath + "\\updatefiles\\KP\\temp\\" + node.InnerText.Substring(node.InnerText.IndexOf('\\') + 1);
                        if (!isInsideFolder(rootKPPath + "\\updatefiles\\KP\\temp", execName))
                        {
                            Log.LogError("updateThirdSoft skip path:" + node.InnerText);
                            continue;
                        }
                        runProcess(execName, false);
                    }
                }


            }
            catch (Exception ex)
            {
                Log.LogError(ex.ToString());
            }

        }

    }


}
