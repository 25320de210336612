/*
 * Shared helpers for the updater. They check a downloaded file against an expected MD5 hex digest,
 * build service URLs by request type, and detect the silent-upgrade launch argument. They also
 * read and write text files under a lock, and encrypt and decrypt strings with AES using one fixed
 * key and IV. The two file helpers share one static lock. The cipher pair only round-trips if the
 * encrypted bytes are Base64-encoded before they are decrypted.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Timers;


namespace update
{
    /// <summary>
    /// 公用方法
    /// </summary>
    public class UpdateUtil
    {
        //加锁
        static readonly object objLock = new object();

        /// <summary>  
        /// 比较文件的CRC   
        /// </summary>  
        public bool compareFileCRC(string newFile, string crcValue)
        {
            // A missing file counts as a mismatch, so the caller gets false rather than an
            // exception.
            if (!System.IO.File.Exists(newFile))
            {
                Log.LogDebug("compareFileCRC 文件不存在:" + newFile);
                return false;
            }

            try
            {
                // Despite the method name, the whole file is hashed with MD5. Any I/O or hashing
                // exception is logged in the catch and turns into false.
                using (var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider())
                {
                    //打开要计算的文件  
                    using (FileStream file = System.IO.File.OpenRead(newFile))
                    {
                        //计算文件的MD5值   
                        byte[] bytes = md5.ComputeHash(file);
                        StringBuilder builder = new StringBuilder();
                        for (int i = 0; i < bytes.Length; i++)
                        {
                            // Each byte becomes two lowercase hex digits, e.g. 0x0A gives "0a", so
                            // a 16-byte digest yields 32 characters.
                            builder.Append(bytes[i].ToString("x2"));
                        }
                        string newCrc = builder.ToString().ToLower();
                        Log.LogDebug("newFile name:" + newFile + " newCrc:" + newCrc + "   crcrvalue:" + crcValue);
                        // Only the expected value needs lowering; a null crcValue throws here, is
                        // caught and logged, and the method returns false.
                        if (newCrc == crcValue.ToLower())
                        {
                            //crc校验相同   
                            return true;
                        }
                        else
                        {
                            //crc校验不相同   
                            return false;
                        }
                    }
                }


            }
            catch (Exception err)
            {
                Log.LogError(err.ToString());
            }
            return false;
        }

        public string getURL(int type)
        {
            string httpUrl = "http://www.update-service.example";

            // Stripping trailing slashes keeps the appended paths, which begin with '/', from
            // producing a double slash.
            httpUrl = httpUrl.TrimEnd(new char[] { '/' });

            // Type 0 requests the latest version, type 1 posts report statistics; any other type
            // returns the bare base address.
            switch (type)
            {
                case 0://获取更新版本
                    httpUrl += "/InterfaceForClient/GetLatestSoftVersion";
                    break;
                case 1://传报表统计分析
                    httpUrl += "/InterfaceForClient/ClientDownloadStatusDeal";
                    break;

            }
            return httpUrl;
        }

        /// <summary>
        /// 启动参数形如“…~…:1”时为静默升级
        /// </summary>
        public static bool isSilentArgument(string str_qdcs)
        {
            // Example: "abc~x:1" gives tildeIndex 3, afterTilde "x:1", colonIndex 1, and the next
            // character "1", so true. A tilde that is absent or at index 0 gives false, and so
            // does a colon first in afterTilde.
            int tildeIndex = str_qdcs.IndexOf('~');
            if (tildeIndex > 0)
            {
                string afterTilde = str_qdcs.Remove(0, tildeIndex + 1);
                int colonIndex = afterTilde.IndexOf(":");
                return colonIndex > 0 && afterTilde.Substring(colonIndex + 1, 1) == "1";
            }
            return false;
        }

        /// <summary>
        /// 保存文件。
        /// 处理异常交给上层。
        /// </summary>
        public void saveFile(string fileName, string fileContent, Encoding encoding = null)
        {
            // The static lock is shared with getFileContent across all instances, so reads and
            // writes within this process never interleave.
            lock (objLock)
            {
                // Null or empty content is skipped entirely, leaving any existing file untouched.
                if (string.IsNullOrEmpty(fileContent))
                {
                    return;
                }
                if (encoding != null)
                {
                    System.IO.File.WriteAllText(fileName, fileContent, encoding);

                }
                else
                {
                    System.IO.File.WriteAllText(fileName, fileContent);
                }
            }
        }

        /// <summary>
        /// 获取文件内容。
        /// 处理异常交给上层。
        /// </summary>
        public String getFileContent(string fileName, Encoding encoding = null)
        {

            string txtContent = "";
            // The existence check runs outside the lock; a missing file yields "", just like an
            // empty file.
            if (!System.IO.File.Exists(fileName))
            {
                return "";
            }

            lock (objLock)
            {
                if (encoding == null)
                {
                    // Without an explicit encoding the text is decoded with Encoding.Default,
                    // though ReadAllText still honours a byte order mark if present.
                    txtContent = System.IO.File.ReadAllText(fileName, System.Text.Encoding.Default);
                }
                else
                {
                    txtContent = System.IO.File.ReadAllText(fileName, encoding);
                }
                return txtContent;
            }
        }

        /// <summary>
        /// 对字符串加密
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public byte[] getEncrptByteData(String data)
        {
            // The key and IV go through ToolUtil.GetBytes exactly as in getDecrptData; both pairs
            // must stay identical for decryption to reverse this output.
            string aesKey = "AES_KEY_16_BYTES";
            string aesIv = "AES_IV_16_BYTES_";
            var aesKeyByte = ToolUtil.GetBytes(aesKey);
            var aesIvByte = ToolUtil.GetBytes(aesIv);
            // Returns raw cipher bytes; a caller must Base64-encode them before handing them to
            // getDecrptData.
            return AES_Crypt.Encrypt(ToolUtil.GetBytes(data), aesKeyByte, aesIvByte);
        }

        /// <summary>
        /// 对字节解密
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public String getDecrptData(String data)
        {
            string aesKey = "AES_KEY_16_BYTES";
            string aesIv = "AES_IV_16_BYTES_";
            var aesKeyByte = ToolUtil.GetBytes(aesKey);
            var aesIvByte = ToolUtil.GetBytes(aesIv);

            // Input that is not valid Base64 makes Convert.FromBase64String throw FormatException,
            // and nothing here catches it.
            return ToolUtil.GetString(AES_Crypt.Decrypt(Convert.FromBase64String(data), aesKeyByte, aesIvByte, null));
        }


    }
}
