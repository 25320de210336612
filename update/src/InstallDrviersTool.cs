/*
 * Refreshes a bundled driver set and its ServiceIoApi service on the local machine. InstallDrivers
 * first kills the helper processes and stops the service. It then hashes each file directly in the
 * program's Automation\drivers folder and in its AisinoCSP subfolder against the same-named file
 * in the system folder. It reinstalls only when a file is missing or differs, and it always ends
 * by restarting the service and the auto-registration helper. Reinstalling copies the whole tree,
 * writes a provider key and a WT_csp.dll key under HKLM\SOFTWARE, and registers the service
 * executable, with each shell command going through RunCmd.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;

namespace update
{
    /// <summary>
    /// 外网电脑改变driver注册表。
    /// </summary>
   public static  class InstallDrviersTool
    {
        /// <summary>
        /// path is the program home, and the drivers are expected under path\Automation\drivers.
        /// Stopping comes first so no running process holds files that are about to be hashed or
        /// overwritten. StartDrivers runs whether or not a reinstall happened.
        /// </summary>
        public static void InstallDrivers(string path)
        {
            StopDrivers();
            if (CheckDriversChange(path))
            {
                ReInstallDrivers(path);
            }

            StartDrivers();

        }


        /// <summary>
        /// Deletes the service, then copies the bundled driver tree into the system folder. Registry
        /// values are written and the service is installed only when the service executable exists
        /// after the copy.
        /// </summary>
        private static void ReInstallDrivers(string mainHome)
        {
            string path = string.Empty;
            if (Environment.Is64BitOperatingSystem)
            {
                // On a 64-bit OS the system directory is cut at its last backslash and SysWOW64 is
                // appended, e.g. C:\Windows\System32 becomes C:\Windows\SysWOW64. StartDrivers and
                // CheckDriversChange repeat the same derivation, so all three must stay in
                // agreement.
                path = Path.Combine(Environment.SystemDirectory.Substring(0, Environment.SystemDirectory.LastIndexOf("\\")), "SysWOW64");
            }
            else
            {
                path = Environment.SystemDirectory;
            }

            //删除服务
            RunCmd("sc delete ServiceIoApi");
            // Existing files in the target are overwritten, and files absent from the source are
            // left in place.
            CopyFolder(Path.Combine(mainHome, "Automation\\drivers"), path);
            string exePath = Path.Combine(path, "AisinoCSP\\ServiceIoApi.exe");

            if (File.Exists(exePath))
            {

                InitDeriverRegister();
                // RunCmd blocks until cmd exits, so the service registration completes before
                // InstallDrivers moves on to StartDrivers.
                RunCmd(string.Format("{0} /service", exePath));
            }


        }

        /// <summary>
        /// Recursively mirrors from into to, depth-first, copying subfolders before the files of
        /// the current folder. Each destination folder is created if missing, and existing files
        /// are overwritten. A missing from folder makes Directory.GetDirectories throw, and the
        /// exception propagates to the caller.
        /// </summary>
        private static void CopyFolder(string from, string to)
        {
            if (!Directory.Exists(to))
            {
                Directory.CreateDirectory(to);
            }

            // 子文件夹
            foreach (string fromSub in Directory.GetDirectories(from))
            {
                CopyFolder(fromSub, Path.Combine(to, Path.GetFileName(fromSub)));
            }

            // 文件
            foreach (string fromFile in Directory.GetFiles(from))
            {

                File.Copy(fromFile, Path.Combine(to, Path.GetFileName(fromFile)), true);
            }
        }

        /// <summary>
        /// First it sets DLLName under HKLM\SOFTWARE\WT_csp.dll, creating that key if it is absent.
        /// It then writes Image Path, Signature and Type through WriteDvrRegister, which opens and
        /// closes the provider key on every call. Writing under HKLM needs administrative rights,
        /// and any registry failure throws to the caller.
        /// </summary>
        private static void InitDeriverRegister()
        {
            RegistryKey lm = Registry.LocalMachine;

            RegistryKey key = lm.OpenSubKey("SOFTWARE\\WT_csp.dll", true);

            if (key == null)
            {
                key = lm.OpenSubKey("SOFTWARE", true).CreateSubKey("WT_csp.dll");
            }

            key.SetValue("DLLName", "WTcsprel.dll");
            key.Close();


            // Stored as REG_SZ rather than REG_EXPAND_SZ, so %SystemRoot% is kept as literal text
            // in the value.
            WriteDvrRegister("Image Path", "%SystemRoot%\\System32\\WT_csp.dll", RegistryValueKind.String);
            string signatureHex = "54 5B 17 90 BE 28 04 C7 A9 8E 41 B6 60 CC DD 48 9A 94 BD F1 70 38 D2 C5 4C 83 7B 0C F0 6E 47 F4 DE 80 84 35 92 68 BD 1B B2 19 7B E4 48 83 C0 72 5F 37 D7 2D 49 58 D1 CB FF 7F C5 F1 87 82 71 12 07 14 7C EB 9C A8 11 05 66 63 96 39 30 D3 65 1E 28 03 D8 8F F0 FB A3 6C 1F A3 B9 8D 7C E5 22 E2 99 12 47 B9 46 5F 66 A6 1A E4 0D 93 FC D0 02 EB F5 D8 75 D8 DC 9A 58 DD 11 AF F3 F9 B6 1B FC 12 00 00 00 00 00 00 00 00";
            // The text is split on single spaces and each two-digit pair is parsed in base 16, so
            // the array gets exactly one byte per pair in the text.
            string[] hexPairs = signatureHex.Split(' ');
            byte[] bytes = new byte[hexPairs.Length];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hexPairs[i], 16);
            }

            WriteDvrRegister("Signature", bytes, RegistryValueKind.Binary);
            WriteDvrRegister("Type", 1, RegistryValueKind.DWord);
            key = lm.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
            key.Close();
        }

        /// <summary>
        /// Writes one value into the Aisino Cryptographic Service Provider V1.0 key under HKLM
        /// Cryptography\Defaults\Provider, creating that key first if it is missing. A value with
        /// the same name is replaced.
        /// </summary>
        private static void WriteDvrRegister(string name, object tovalue, RegistryValueKind vKind)
        {
            RegistryKey lm = Registry.LocalMachine;

            RegistryKey key = lm.OpenSubKey("SOFTWARE\\Microsoft\\Cryptography\\Defaults\\Provider\\Aisino Cryptographic Service Provider V1.0", true);

            if (key == null)
            {
                key = lm.OpenSubKey("SOFTWARE\\Microsoft\\Cryptography\\Defaults\\Provider", true).CreateSubKey("Aisino Cryptographic Service Provider V1.0");
            }

            key.SetValue(name, tovalue, vKind);
            key.Close();

        }

        /// <summary>
        /// 写注册表中 run 项目
        /// </summary>
        /// <remarks>办理登录后自动启动</remarks>
        /// <param name="name"></param>
        /// <param name="tovalue"></param>
        private static void WriteDirverReg(string name, object tovalue)
        {
            RegistryKey lm = Registry.LocalMachine;

            // Unlike the provider key, the Run key is not created if it is missing. SetValue
            // without a kind stores a string as REG_SZ.
            RegistryKey key = lm.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);

            key.SetValue(name, tovalue);
            key.Close();
        }

        /// <summary>
        /// Starts the service only when its executable exists in the system folder. Separately, if
        /// wtautoreg.exe exists, it is recorded under wtautocertreg in the HKLM Run key and
        /// launched at once. The two steps are independent, so either can happen without the other.
        /// </summary>
        private static void StartDrivers()
        {
            string path = string.Empty;
            if (Environment.Is64BitOperatingSystem)
            {
                path = Path.Combine(Environment.SystemDirectory.Substring(0, Environment.SystemDirectory.LastIndexOf("\\")), "SysWOW64");
            }
            else
            {
                path = Environment.SystemDirectory;
            }
            string exePath = Path.Combine(path, "AisinoCSP\\ServiceIoApi.exe");

            if (File.Exists(exePath))
            {
                RunCmd("sc start ServiceIoApi");
            }

            exePath = Path.Combine(path, "AisinoCSP\\wtautoreg.exe");
            if (File.Exists(exePath))
            {
                WriteDirverReg("wtautocertreg", exePath);
                Process.Start(exePath);
            }
        }

        /// <summary>
        /// Order matters: helper processes are killed, the service is stopped and given one second
        /// to exit. Any service process still running is killed last, before any file is compared
        /// or copied.
        /// </summary>
        private static void StopDrivers()
        {

            //杀exe. 
            Process[] processes = Process.GetProcessesByName("wtautoreg.exe");
            // Each name is queried twice, with and without .exe, and matches are compared against
            // Process.ProcessName, which carries no extension. Kill throws if the process has
            // already exited or access is denied, and that exception leaves StopDrivers before the
            // service is stopped.
            if (processes != null && processes.Length > 0)
            {
                foreach (Process p in processes)
                {
                    p.Kill();
                }
            }

            processes = Process.GetProcessesByName("wtautoreg");
            if (processes != null && processes.Length > 0)
            {
                foreach (Process p in processes)
                {
                    p.Kill();
                }
            }

            processes = Process.GetProcessesByName("usautoreg.exe");
            if (processes != null && processes.Length > 0)
            {
                foreach (Process p in processes)
                {
                    p.Kill();
                }
            }

            processes = Process.GetProcessesByName("usautoreg");
            if (processes != null && processes.Length > 0)
            {
                foreach (Process p in processes)
                {
                    p.Kill();
                }
            }

            RunCmd("sc stop ServiceIoApi");

            System.Threading.Thread.Sleep(1000);
            //运行时的exe
            processes = Process.GetProcessesByName("ServiceIoApi.exe");

            if (processes != null && processes.Length > 0)
            {
                foreach (Process p in processes)
                {
                    p.Kill();
                }
            }

            processes = Process.GetProcessesByName("ServiceIoApi");

            if (processes != null && processes.Length > 0)
            {
                foreach (Process p in processes)
                {
                    p.Kill();
                }
            }

        }


        /// <summary>
        /// Feeds cmdStr and then exit to an interactive cmd.exe through redirected standard input,
        /// and blocks until cmd ends. It returns true once cmd has exited, whatever the command's
        /// own exit status. It returns false only when starting or writing to cmd throws, and that
        /// exception is swallowed. showNoWindow maps straight to CreateNoWindow, so the default
        /// hides the console.
        /// </summary>
        private static bool RunCmd(string cmdStr, bool showNoWindow = true)
        {
            bool result = false;
            try
            {
                using (Process myPro = new Process())
                {
                    myPro.StartInfo.FileName = "cmd.exe";
                    myPro.StartInfo.UseShellExecute = false;
                    myPro.StartInfo.RedirectStandardInput = true;
                    myPro.StartInfo.RedirectStandardOutput = true;
                    myPro.StartInfo.RedirectStandardError = true;
                    myPro.StartInfo.CreateNoWindow = showNoWindow;
                    myPro.Start();

                    myPro.StandardInput.WriteLine(cmdStr);
                    myPro.StandardInput.WriteLine("exit");
                    myPro.StandardInput.AutoFlush = true;
                    myPro.WaitForExit();
                    result = true;
                }
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Returns true when any file directly in Automation\drivers, or directly in its AisinoCSP
        /// subfolder, is missing from the system folder or differs from its counterpart there.
        /// Deeper folders and extra files in the target are not compared. Example: if
        /// drivers\AisinoCSP\ServiceIoApi.exe has no counterpart in SysWOW64\AisinoCSP, the second
        /// check returns true.
        /// </summary>
        private static bool CheckDriversChange(string path)
        {
            string systemPath = string.Empty;
            if (Environment.Is64BitOperatingSystem)
            {
                systemPath = Path.Combine(Environment.SystemDirectory.Substring(0, Environment.SystemDirectory.LastIndexOf("\\")), "SysWOW64");
            }
            else
            {
                systemPath = Environment.SystemDirectory;
            }

            string mainHome = Path.Combine(path, "Automation\\drivers");

            if (CheckFileChange(mainHome, systemPath))
            {
                return true;
            }
            mainHome = Path.Combine(mainHome, "AisinoCSP\\");
            systemPath = Path.Combine(systemPath, "AisinoCSP\\");

            if (CheckFileChange(mainHome, systemPath))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns at the first file that is missing or differs, and skips subdirectories of
        /// srcPath. A missing srcPath makes GetFileSystemInfos throw DirectoryNotFoundException,
        /// which propagates up through InstallDrivers.
        /// </summary>
        private static bool CheckFileChange(string srcPath, string tarPath)
        {

            DirectoryInfo dir = new DirectoryInfo(srcPath);
            FileSystemInfo[] fileArray = dir.GetFileSystemInfos();

            foreach (FileSystemInfo file in fileArray)
            {

                string fullName = string.Empty;
                if (!(file is DirectoryInfo))
                {
                    fullName = file.FullName;

                    string tarFile = Path.Combine(tarPath, file.Name);

                    if (!File.Exists(tarFile) || !IsSameFile(fullName, tarFile))
                    {
                        return true;
                    }
                }



            }

            return false;
        }


        /// <summary>
        /// Both files are hashed with the same default HashAlgorithm instance, and the hex strings
        /// produced by BitConverter are compared. Files with identical contents therefore give
        /// equal strings.
        /// </summary>
        private static bool IsSameFile(string filePath1, string filePath2)
        {

            using (HashAlgorithm hashAlgorithm = HashAlgorithm.Create())
            {
                // Both files are opened read-only, so a loaded or read-only driver file can be compared.
                using (FileStream stream = File.OpenRead(filePath1))
                {
                    using (FileStream stream2 = File.OpenRead(filePath2))
                    {

                        byte[] result = hashAlgorithm.ComputeHash(stream);
                        byte[] bytes2 = hashAlgorithm.ComputeHash(stream2);

                        string str = BitConverter.ToString(result);
                        string str2 = BitConverter.ToString(bytes2);
                        return (str == str2);
                    }

                }
            }

        }

        /// <summary>
        /// 取得文件的MD5值
        /// </summary>
        /// <param name="fileName">指定文件的全路径名</param>
        /// <returns>Md5值</returns>
        private static string GetMD5HashFromFile(string fileName)
        {
            try
            {
                FileStream file = new FileStream(fileName, System.IO.FileMode.Open);
                MD5 md5 = new MD5CryptoServiceProvider();
                byte[] retVal = md5.ComputeHash(file);
                file.Close();
                StringBuilder sb = new StringBuilder();
                // Each of the 16 MD5 bytes becomes two lowercase hex digits, giving a 32-character
                // string; e.g. byte 0x0A is written as 0a.
                for (int i = 0; i < retVal.Length; i++)
                {
                    sb.Append(retVal[i].ToString("x2"));
                }

                return sb.ToString();
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing or locked file, is rethrown as a plain Exception
                // that carries only the original message.
                throw new Exception("GetMD5HashFromFile() fail,error:" + ex.Message);
            }
        }



    }

}
