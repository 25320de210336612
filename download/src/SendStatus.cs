/*
 * Reports one update status to the server on a background thread. beginAction stores the status
 * and two version strings, then starts judgeCondition, which takes the URL from
 * UpdateUtil.getURL(1) and calls sendReportToServer. That method builds the INPUT XML in getData,
 * has UpdateUtil encrypt it, POSTs it and passes the reply text to analasisInfoFromServer, which
 * decrypts it through UpdateUtil and looks for OUTPUT/SLZT. The field bs carries the sent status
 * from getData to the reply handling, where an accepted update-success report removes the
 * UpdateBean.updatePath directory and calls initFolder. Every exception is swallowed and nothing
 * is retried.
 */
using System;
using System.IO;
using System.Xml;
using System.Net;


namespace download
{
    //向服务器汇报下载状态类
    public class SendStatus
    {

        /// <summary>
        /// Cleared before each send and set to true by analasisInfoFromServer when the reply holds
        /// an SLZT node.
        /// </summary>
        private bool isServerGetInfo = false;
        private REPORTSTATUS repStatus;
        private string URL = "";
        private UpdateUtil upUtil;
        /// <summary>
        /// Set only by getData, so a status other than the three handled keeps the value from an
        /// earlier call on this instance, or -1 on the first call.
        /// </summary>
        private int bs = -1;//0 begin   1 succ  2 update

        private string KPMVer = "";
        private string DCMVer = "";
        /// <summary>
        /// Milliseconds, applied by HttpWebRequest to GetRequestStream and GetResponse.
        /// </summary>
        private int _timeout = 5000;

        public SendStatus()
        {
            upUtil = new UpdateUtil();
        }


        /// <summary>
        /// File.ReadAllLines throws when updatefiles\cf under the base folder is missing, and
        /// sendReportToServer catches that, so no report goes out.
        /// </summary>
        private string getData()
        {
            //组织成xml格式
            string[] nsrinfo = System.IO.File.ReadAllLines(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') + "\\updatefiles\\cf");
            string nsrsbh = "";
            string kpjh = "0";
            string dqbh = "";
            if (nsrinfo != null && nsrinfo.Length != 0)
            {
                // The three reads stop at the first missing line. With a two-line file NSRSBH and
                // KPJH are taken and DQBH stays empty, and with one line KPJH stays "0".
                try
                {
                    nsrsbh = nsrinfo[0];
                    kpjh = nsrinfo[1];
                    dqbh = nsrinfo[2];
                }
                catch { }
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", "GBK", null)); //XmlDeclaration创建指定版本的 XmlDocument正确格式的 XML 文档类型节点
            // KPBBH, ZSJCBBH and DCBBH are always sent empty.
            XmlElement xmlRE = xmlDoc.CreateElement("INPUT");
            xmlDoc.AppendChild(xmlRE);

            XmlElement xmlNSRSBH = xmlDoc.CreateElement("NSRSBH");
            xmlNSRSBH.InnerText = nsrsbh;
            xmlRE.AppendChild(xmlNSRSBH);

            XmlElement xmlKPJH = xmlDoc.CreateElement("KPJH");
            xmlKPJH.InnerText = kpjh;
            xmlRE.AppendChild(xmlKPJH);

            XmlElement xmlKPBBH = xmlDoc.CreateElement("KPBBH");
            xmlRE.AppendChild(xmlKPBBH);

            XmlElement xmlZSJCBBH = xmlDoc.CreateElement("ZSJCBBH");
            xmlRE.AppendChild(xmlZSJCBBH);

            XmlElement xmlDCBBH = xmlDoc.CreateElement("DCBBH");
            xmlRE.AppendChild(xmlDCBBH);

            XmlElement xmlDCMBBH = xmlDoc.CreateElement("DCMBBH");
            xmlDCMBBH.InnerText = this.DCMVer;
            xmlRE.AppendChild(xmlDCMBBH);

            XmlElement xmlKPMBBH = xmlDoc.CreateElement("KPMBBH");
            xmlKPMBBH.InnerText = this.KPMVer;
            xmlRE.AppendChild(xmlKPMBBH);

            XmlElement xmlDQBH = xmlDoc.CreateElement("DQBH");
            xmlDQBH.InnerText = dqbh;
            xmlRE.AppendChild(xmlDQBH);   

            XmlElement xmlAutoTypeList = xmlDoc.CreateElement("AutoTypeList");
            xmlRE.AppendChild(xmlAutoTypeList);

            // BeginDownload, DownloadSucc and UpdateSucc each add one AutoType with ZTLX 0, 1 or 2
            // and the local time as yyyy-MM-dd HH:mm:ss. Any other status leaves AutoTypeList
            // empty.
            if (repStatus == REPORTSTATUS.BeginDownload)
            {
                //开始下载
                XmlElement xmlAutoType = xmlDoc.CreateElement("AutoType"); 
                xmlAutoTypeList.AppendChild(xmlAutoType);

                XmlElement xmlZTLX = xmlDoc.CreateElement("ZTLX");
                xmlZTLX.InnerText = "0";
                xmlAutoType.AppendChild(xmlZTLX);

                XmlElement xmlSJLXSJ = xmlDoc.CreateElement("SJLXSJ");
                xmlSJLXSJ.InnerText = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                xmlAutoType.AppendChild(xmlSJLXSJ);
                bs = 0;
            }
            else if (repStatus == REPORTSTATUS.DownloadSucc)
            {
                //下载完成
                XmlElement xmlAutoType = xmlDoc.CreateElement("AutoType");
                xmlAutoTypeList.AppendChild(xmlAutoType);

                XmlElement xmlZTLX = xmlDoc.CreateElement("ZTLX");
                xmlZTLX.InnerText = "1";
                xmlAutoType.AppendChild(xmlZTLX);

                XmlElement xmlSJLXSJ = xmlDoc.CreateElement("SJLXSJ");
                xmlSJLXSJ.InnerText = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                xmlAutoType.AppendChild(xmlSJLXSJ);
                bs = 1;
            }
            else if (repStatus == REPORTSTATUS.UpdateSucc)
            {
                //升级完成
                XmlElement xmlAutoType = xmlDoc.CreateElement("AutoType");
                xmlAutoTypeList.AppendChild(xmlAutoType);

                XmlElement xmlZTLX = xmlDoc.CreateElement("ZTLX");
                xmlZTLX.InnerText = "2";
                xmlAutoType.AppendChild(xmlZTLX);

                XmlElement xmlSJLXSJ = xmlDoc.CreateElement("SJLXSJ");
                xmlSJLXSJ.InnerText = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                xmlAutoType.AppendChild(xmlSJLXSJ);
                bs = 2;
            }
            return xmlDoc.InnerXml;
        }


        private void judgeCondition()
        {
            URL = upUtil.getURL(1);
            isServerGetInfo = false;
            sendReportToServer();
        }

        private void sendReportToServer()
        {
            try
            {
                string data = getData();
                if (data == "")
                {
                    return;
                }
                //数据加密
                byte[] datab = upUtil.getEncrptByteData(data);

                // An empty or relative URL from getURL makes this constructor throw, and the catch
                // below drops the report.
                Uri httpURL = new Uri(URL);
                //以下是发送数据的代码 
                HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(httpURL);
                httpReq.Method = "POST";
                httpReq.Timeout = _timeout;
                httpReq.ContentType = "text/plain";
                // ContentLength must match the bytes written to the request stream, so it is taken
                // from the encrypted array and not from the XML string.
                httpReq.ContentLength = datab.Length;
                httpReq.Headers.Add("KPLX", "KPM");
                using (Stream newStream = httpReq.GetRequestStream())
                {
                    newStream.Write(datab, 0, datab.Length);
                    newStream.Flush();
                    newStream.Close();
                }

                string read;
                using (HttpWebResponse httpRes = (HttpWebResponse)httpReq.GetResponse())
                using (StreamReader sr = new StreamReader(httpRes.GetResponseStream()))
                {
                    // The whole reply body is read as text, and only then is it decrypted and
                    // parsed.
                    read = sr.ReadToEnd();

                    sr.Close();
                    httpRes.Close();
                }

                if (httpReq != null)
                {
                    httpReq.Abort();
                }

                analasisInfoFromServer(read);
            }
            catch (Exception)
            {
            }
        }

        //解析服务器返回信息
        private void analasisInfoFromServer(string info)
        {
            try
            {
                //数据解密
                string readInfo = upUtil.getDecrptData(info);

                XmlDocument xmldoc = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities named in the
                // reply.
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(readInfo);

                // Only the presence of SLZT is checked, and its value is never inspected.
                XmlNode nsSLZT = xmldoc.SelectSingleNode("OUTPUT/SLZT");

                if (nsSLZT != null)
                {
                    //判断服务器是否接受成功   接受成功
                    switch (bs)
                    {
                        case 0:
                            isServerGetInfo = true;
                            break;
                        case 1:
                            isServerGetInfo = true;
                            //不需要清空conf文件
                            break;
                        case 2:
                            isServerGetInfo = true;
                            //删除updatefiles文件夹
                            if (Directory.Exists(UpdateBean.updatePath))
                            {
                                try
                                {
                                    // If the recursive delete throws, initFolder is skipped and
                                    // the catch leaves the directory whole or partly deleted.
                                    Directory.Delete(UpdateBean.updatePath, true);
                                    upUtil.initFolder();
                                }
                                catch (Exception) { }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        
        /// <summary>
        /// The worker thread reads the fields set here, so a second call on the same instance
        /// before the first report is built can change what the first one sends.
        /// </summary>
        public void beginAction(REPORTSTATUS rs1,string kpmVer="",string dcmVer="")
        {
            this.repStatus = rs1;
            this.KPMVer = kpmVer;
            this.DCMVer = dcmVer;
            // As a background thread it does not keep the process alive, and the report is cut off
            // if the process exits.
            new System.Threading.Thread(new System.Threading.ThreadStart(judgeCondition)) { Priority = System.Threading.ThreadPriority.BelowNormal, IsBackground = true }.Start();
        }
    }
}
