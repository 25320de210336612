/*
 * Shared strings for the updater: status texts, key names for report and update fields, and the
 * folder and XML file paths for downloaded updates.
 */
using System;
using System.Xml.XPath;

namespace download
{
    public static class UpdateBean
    {
        //服务器返回客户端文件目录  基本都是中文的名字
        public static string Downloading = "下载中";
        public static string DownloadSuccess = "下载完成";
        public static string BeginStatus = "BEGINSTATUS"; //汇报状态
        public static string BeginTime="BEGINTIME";  //汇报时间
        public static string DownloadedStatus = "DOWNLOADEDSTATUS";
        public static string DownloadedTime="DOWNLOADEDTIME";
        public static string UpdateStatus = "UPDATESTATUS";
        public static string UpdateTime="UPDATETIME";
        public static string OpenFlag = "OPENFLAG";//强制打开按钮档标志
        /// <summary>
        /// The values 0, 1 and 2 match DownType's UerChoose, ForceAsyn and ForceSyn.
        /// </summary>
        public static string UpdateType="UPDATETYPE";//升级类型 0 区分 1 强制异步 2 强制同步
        public static string KPNewVersion = "KPNEWVERSION";  //开票软件版本号
        public static string URL = "URL";
        public static string KPVerDesc = "KPVERDESC";  //开票程序版本描述
        public static string ZSJCNewVersion="ZSJCNEWVERSION"; //证书检查新版本号
        public static string ZSJCVerDesc="ZSJCVERDESC"; //证书检查版本描述
        public static string DCNewVersion = "DCNEWVERSION";//读卡器新版本
        public static string DCVerDesc="DCVERDESC";//读卡器版本描述

        public static string updatePath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') + "\\updatefiles";  //接受文件所在文件夹

        /// <summary>
        /// Static fields are initialized in text order, so updatePath is already set here; putting
        /// this line first would leave just \downloadfile.xml.
        /// </summary>
        public static string downloadInfoFileName = updatePath + "\\downloadfile.xml";   //第一次接受文件目录信息的文件
    }
}
