/*
 * Reports update progress to a server on a background thread. beginAction stores the status and
 * versions, then judgeCondition fetches the URL and sendReportToServer posts the body. getData
 * builds that body as GBK-declared XML from a three-line cf file and the status, and the body is
 * encrypted before it is sent. analasisInfoFromServer then decrypts the reply. Every failure on
 * that thread is swallowed, and the only outcome kept is isServerGetInfo.
 */
using System;
using System.Threading;
using System.Net;
using System.IO;
using System.Xml;

namespace update
{
    /// <summary>
    /// 更新状态上报
    /// </summary>
    public class SendStatus
    {
        /// <summary>
        /// Reset to false before each send, and set to true only when the reply contains an
        /// OUTPUT/SLZT node. Like the fields below, it is shared with the thread that beginAction
        /// starts.
        /// </summary>
        private bool isServerGetInfo = false;
        private REPORTSTATUS repStatus;

        private string URL = "";

        /// <summary>
        /// Set by getData to 0 for detected, 1 for downloaded and 2 for update succeeded. For any
        /// other status it keeps its last value, starting at -1, and -1 leaves isServerGetInfo
        /// false.
        /// </summary>
        private int bs = -1;

        private string KPMVer = "";

        private string DCMVer = "";

        private UpdateUtil upUtil;

        /// <summary>
        /// Milliseconds applied to HttpWebRequest.Timeout for the request and response calls.
        /// </summary>
        private int _timeout = 5000;

        public SendStatus()
        {
            upUtil = new UpdateUtil();
        }

        /// <summary>
        /// 构造上报实体
        /// </summary>
        private string getData()
        {
            string[] arr = System.IO.File.ReadAllLines(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') + "\\updatefiles\\cf");
            string nsrsbh = "";
            string kpjh = "0";
            string dqbm = "";
            if (arr != null && arr.Length > 0)
            {
                try
                {
                    nsrsbh = arr[0];
                    kpjh = arr[1];
                    dqbm = arr[2];
                }
                catch (Exception)
                {
                    //ignore  
                }
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", "GBK", null));
            XmlElement rootElement = xmlDoc.CreateElement("INPUT");
            xmlDoc.AppendChild(rootElement);
            XmlElement nsrsbhxml = xmlDoc.CreateElement("NSRSBH");
            nsrsbhxml.InnerText = nsrsbh;
            rootElement.AppendChild(nsrsbhxml);
            XmlElement kpjhxml = xmlDoc.CreateElement("KPJH");
            kpjhxml.InnerText = kpjh;
            rootElement.AppendChild(kpjhxml);
            // KPBBH, ZSJCBBH and DCBBH are always sent empty.
            XmlElement kpbbhxml = xmlDoc.CreateElement("KPBBH");
            rootElement.AppendChild(kpbbhxml);
            XmlElement zsjcbbhxml = xmlDoc.CreateElement("ZSJCBBH");
            rootElement.AppendChild(zsjcbbhxml);
            XmlElement dcbbhxml = xmlDoc.CreateElement("DCBBH");
            rootElement.AppendChild(dcbbhxml);
            XmlElement DCMBBH = xmlDoc.CreateElement("DCMBBH");
            DCMBBH.InnerText = DCMVer;
            rootElement.AppendChild(DCMBBH);
            XmlElement KPMBBH = xmlDoc.CreateElement("KPMBBH");
            KPMBBH.InnerText = KPMVer;
            rootElement.AppendChild(KPMBBH);
            XmlElement DQBH = xmlDoc.CreateElement("DQBH");
            DQBH.InnerText = dqbm;
            rootElement.AppendChild(DQBH);
            XmlElement autoTypeList = xmlDoc.CreateElement("AutoTypeList");
            rootElement.AppendChild(autoTypeList);


            // One AutoType entry is added for each of the three handled statuses, with ZTLX 0, 1
            // or 2 and the local time. Any other status sends an empty AutoTypeList.
            if (repStatus == REPORTSTATUS.Detected)
            {
                //升级检测成功
                XmlElement autoType = xmlDoc.CreateElement("AutoType");
                autoTypeList.AppendChild(autoType);
                XmlElement ZTLX = xmlDoc.CreateElement("ZTLX");
                ZTLX.InnerText = "0";
                autoType.AppendChild(ZTLX);
                XmlElement SJLXSJ = xmlDoc.CreateElement("SJLXSJ");
                SJLXSJ.InnerText = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                autoType.AppendChild(SJLXSJ);
                bs = 0;
            }
            else if (repStatus == REPORTSTATUS.DownloadSucc)
            {
                //升级包下载成功
                XmlElement autoType = xmlDoc.CreateElement("AutoType");
                autoTypeList.AppendChild(autoType);
                XmlElement ZTLX = xmlDoc.CreateElement("ZTLX");
                ZTLX.InnerText = "1";
                autoType.AppendChild(ZTLX);
                XmlElement SJLXSJ = xmlDoc.CreateElement("SJLXSJ");
                SJLXSJ.InnerText = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                autoType.AppendChild(SJLXSJ);
                bs = 1;
            }
            else if (repStatus == REPORTSTATUS.UpdateSucc)
            {
                //本次升级成功
                XmlElement autoType = xmlDoc.CreateElement("AutoType");
                autoTypeList.AppendChild(autoType);
                XmlElement ZTLX = xmlDoc.CreateElement("ZTLX");
                ZTLX.InnerText = "2";
                autoType.AppendChild(ZTLX);
                XmlElement SJLXSJ = xmlDoc.CreateElement("SJLXSJ");
                SJLXSJ.InnerText = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                autoType.AppendChild(SJLXSJ);
                bs = 2;
            }
            return xmlDoc.InnerXml;
        }

        private void judgeCondition()
        {
            // Resetting the flag before sending makes it reflect only this report.
            URL = upUtil.getURL(1);

            isServerGetInfo = false;

            sendReportToServer();
        }

        /// <summary>
        /// 发送状态上报
        /// </summary>
        private void sendReportToServer()
        {
            try
            {
                string requestXml = getData();
                if (requestXml == "")
                {
                    return;
                }

                byte[] sendByte = upUtil.getEncrptByteData(requestXml);

                // A missing or malformed URL makes new Uri throw, which the catch below swallows,
                // so no report is sent.
                HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(new Uri(URL));
                webReq.Method = "POST";
                webReq.Timeout = _timeout;
                webReq.ContentType = "text/plain";
                webReq.ContentLength = sendByte.Length;
                webReq.Headers.Add("KPLX", "KPM");
                using (Stream myStream = webReq.GetRequestStream())
                {
                    myStream.Write(sendByte, 0, sendByte.Length);
                    myStream.Flush();
                    myStream.Close();
                }
                string resultString;
                using (HttpWebResponse result = (HttpWebResponse)webReq.GetResponse())
                using (StreamReader sr = new StreamReader(result.GetResponseStream()))
                {
                    resultString = sr.ReadToEnd();
                    sr.Close();
                    result.Close();
                }

                if (webReq != null)
                    webReq.Abort();

                analasisInfoFromServer(resultString);
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// 解析服务器返回
        /// </summary>
        /// <param name="info"></param>
        private void analasisInfoFromServer(string info)
        {
            try
            {
                // If the decrypted text is not well-formed XML, LoadXml throws and the reply is
                // ignored, leaving isServerGetInfo false.
                string decryptData = upUtil.getDecrptData(info);
                XmlDocument xd = new XmlDocument();
                xd.LoadXml(decryptData);


                XmlNode returnCodeNode = xd.SelectSingleNode("OUTPUT/SLZT");
                if (returnCodeNode != null)
                {
                    // Only the node's presence counts and its value is not read. Each of the three
                    // known status codes sets the same flag.
                    switch (bs)
                    {
                        case 0://升级检测成功
                            isServerGetInfo = true;
                            break;
                        case 1://升级包下载成功
                            isServerGetInfo = true;
                            break;
                        case 2://本次升级成功
                            isServerGetInfo = true;
                            break;
                    }
                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Returns at once, and the report runs on a below-normal-priority background thread that
        /// ends when the process exits. Calling again before that thread finishes overwrites the
        /// shared fields it reads.
        /// </summary>
        public void beginAction(REPORTSTATUS rs1, string kpmVer = "", string dcmVer = "")
        {
            repStatus = rs1;
            KPMVer = kpmVer;
            DCMVer = dcmVer;
            Thread thread = new Thread(new ThreadStart(judgeCondition));
            thread.Priority = ThreadPriority.BelowNormal;
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
