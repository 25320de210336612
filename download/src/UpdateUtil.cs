/*
 * Gathers the download program's helpers: it creates the receive folders, encrypts and decrypts
 * GBK text with AES, compares installed files by MD5, builds the server's interface URLs, reads
 * and writes text files, and blanks control characters before XML parsing. The three crypto
 * methods derive key and IV bytes the same way and delegate to AES_Crypt, so output from one
 * decrypts in the others. The file methods share objLock, so a save and a read through any
 * instances never overlap.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.XPath;
using System.Security.Cryptography;
using System.IO;

namespace download
{
    /**
 * This class provide all common methods
 */
    public class UpdateUtil
    {
        public UpdateUtil() { }

        //初始化接收文件所在文件夹
        public void initFolder()
        {
            if (!Directory.Exists(UpdateBean.updatePath))
            {
                Directory.CreateDirectory(UpdateBean.updatePath);
            }
            if (!Directory.Exists(UpdateBean.updatePath + "\\KP"))
            {
                Directory.CreateDirectory(UpdateBean.updatePath + "\\KP");
            }
            if (!Directory.Exists(UpdateBean.updatePath + "\\DC"))
            {
                Directory.CreateDirectory(UpdateBean.updatePath + "\\DC");
            }
        }


        /// <summary>
        /// Text, key and IV are all encoded as GBK before encryption. The return is raw ciphertext,
        /// which callers base64-encode themselves where they need text.
        /// </summary>
        public byte[] getEncrptByteData(string data)
        {
            string key = "AES_KEY_16_BYTES";
            string iv = "AES_IV_16_BYTES_";
            byte[] keyb = System.Text.Encoding.GetEncoding("GBK").GetBytes(key);
            byte[] ivb = System.Text.Encoding.GetEncoding("GBK").GetBytes(iv);
            return AES_Crypt.Encrypt(System.Text.Encoding.GetEncoding("GBK").GetBytes(data), keyb, ivb);
        }

        /// <summary>
        /// Expects base64 text. A malformed string makes Convert.FromBase64String throw, and
        /// ciphertext made with other key bytes fails the PKCS7 padding check with a
        /// CryptographicException.
        /// </summary>
        public string getDecrptData(string data)
        {
            string key = "AES_KEY_16_BYTES";
            string iv = "AES_IV_16_BYTES_";
            byte[] keyb = System.Text.Encoding.GetEncoding("GBK").GetBytes(key);
            byte[] ivb = System.Text.Encoding.GetEncoding("GBK").GetBytes(iv);
            byte[] dec = AES_Crypt.Decrypt(Convert.FromBase64String(data), keyb, ivb);
            return System.Text.Encoding.GetEncoding("GBK").GetString(dec);
        }

        /// <summary>
        /// Same as the string overload, but takes ciphertext bytes that are already decoded.
        /// </summary>
        public string getDecrptData(byte[] datab)
        {
            string key = "AES_KEY_16_BYTES";
            string iv = "AES_IV_16_BYTES_";
            byte[] keyb = System.Text.Encoding.GetEncoding("GBK").GetBytes(key);
            byte[] ivb = System.Text.Encoding.GetEncoding("GBK").GetBytes(iv);
            byte[] dec = AES_Crypt.Decrypt(datab, keyb, ivb);
            return System.Text.Encoding.GetEncoding("GBK").GetString(dec);
        }


        //判断文件md5是否一致
        public bool compareFileMD5(string fileName, string FileMD5)
        {
            // An empty name never counts as a match.
            if (fileName == "")
            {
                return false;
            }
            string basePath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
            // Names beginning with "app" map into the program's own folder: "app\main.dll" loses
            // its first four characters and becomes the base directory plus "\main.dll". Other
            // names are used as given, with relative ones resolved against the current directory.
            if (fileName.StartsWith("app"))
            {
                fileName =  basePath + "\\" + fileName.Substring(4);
            }

            if (!System.IO.File.Exists(fileName))
            {
                return false;
            }
            try
            {
                //string md5二进制字符串
                using (System.Security.Cryptography.MD5CryptoServiceProvider md5provider = new MD5CryptoServiceProvider())
                {
                    using (System.IO.FileStream fs = System.IO.File.OpenRead(fileName))
                    {
                        // The hash is read straight from the stream, so a large file is never
                        // loaded whole.
                        byte[] bt = md5provider.ComputeHash(fs);
                        System.Text.StringBuilder sb = new System.Text.StringBuilder();

                        // Each byte becomes two lowercase hex digits, 32 characters in all, and
                        // the result is compared case-insensitively with the listed value.
                        for (int i = 0; i < bt.Length; i++)
                            sb.Append(bt[i].ToString("x2"));
                        string md5Str = sb.ToString();
                        if (md5Str.ToLower() == FileMD5.ToLower())
                            return true;
                        else
                            return false;
                    }
                }
            }
            catch (Exception) { }
            return false;
        }

        public string getURL(int type)
        {
            string url = "http://update.example";
            // Trimming trailing slashes keeps the appended paths from forming a double slash.
            // Types 0 and 1 pick the two interface paths, and any other value returns the bare
            // base URL.
            url = url.TrimEnd('/');
            switch (type)
            {
                case 0:
                    url += "/InterfaceForClient/GetLatestSoftVersion";
                    break;
                case 1:
                    url += "/InterfaceForClient/ClientDownloadStatusDeal";
                    break;
            }
            return url;
        }

        /// <summary>
        /// Static, so one lock is shared by every UpdateUtil instance in the process.
        /// </summary>
        private static object objLock = new object();

        public void saveFile(string fileName, string fileContent, Encoding encoding = null)
        {
            lock (objLock)
            {
                // Null or empty content leaves any existing file untouched instead of truncating
                // it.
                if (string.IsNullOrEmpty(fileContent))
                {
                    return;
                }
                if (encoding == null)
                {
                    // Without an explicit encoding, Encoding.Default is used, and getFileContent
                    // must read with the same encoding to get the text back.
                    System.IO.File.WriteAllText(fileName, fileContent, Encoding.Default);
                }
                else
                {
                    System.IO.File.WriteAllText(fileName, fileContent, encoding);
                }
            }
        }

        public string getFileContent(string fileName, Encoding encoding = null)
        {
            string content = "";
            // The existence check runs outside the lock. A missing file gives an empty string, not
            // an exception.
            if(!File.Exists(fileName))
            {
                return "";
            }
            lock (objLock)
            {
                if (encoding == null)
                {
                    content = System.IO.File.ReadAllText(fileName, Encoding.Default);
                }
                else
                {
                    content = System.IO.File.ReadAllText(fileName, encoding);
                }
                return content;
            }
        }

        /// <summary>
        /// 替换xml低位控制字符为0x20,避免xml文件加载出错
        /// </summary>
        /// <param name="tmp"></param>
        /// <returns></returns>
        public static string ReplaceLowOrderASCIICharacters(string tmp)
        {
            StringBuilder resultBuilder = new StringBuilder();

            foreach (char node in tmp)
            {
                int value = System.Convert.ToInt32(node);
                if ((0 <= value && value <= 8) || 
                    (11 <= value && value <= 12) || 
                    (14 <= value && value <= 32)
                    )
                {
                    resultBuilder.Append(" ");
                }
                else
                {
                    resultBuilder.Append(node);
                }
            }
            return resultBuilder.ToString();
        }
    }
}
