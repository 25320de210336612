/*
 * Supplies what the program tests share. Package describes an update's files and writes them
 * either to the server's site folder with a fresh listing, or into updatefiles as a finished
 * download, always together with the cf file. ProgramFolder makes a temporary folder pair and runs
 * the real programs and the local update server under mono, with http_proxy aimed at a free local
 * port. It reads back logs and reports, and kills and deletes everything on Dispose. Win reads the
 * X display with xwininfo, xprop and xdotool to find, inspect and click windows by their text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Xunit;

// The programs share one X display and one proxy port per run: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// An update package: its files on the stand-in server, and its listing as the main program leaves it
    /// beside download.exe, or as download.exe leaves it once everything is fetched.
    /// </summary>
    class Package
    {
        /// <summary>
        /// The defaults give a listing with UpdateType 2 and both parts described; tests override
        /// single fields with object initializers.
        /// </summary>
        public string UpdateType = "2";
        public string KPVersion = "3.1.0", KPDesc = "修复若干问题";
        public string DCVersion = "2.2.0", DCDesc = "底层驱动更新";
        /// <summary>
        /// Each entry holds the part ("KP" or "DC"), a backslash relative path and the raw content.
        /// </summary>
        readonly List<Tuple<string, string, byte[]>> files = new List<Tuple<string, string, byte[]>>();

        public Package Add(string part, string relativePath, byte[] content)
        {
            files.Add(Tuple.Create(part, relativePath, content));
            return this;
        }

        /// <summary>
        /// String content is stored as UTF-8 bytes, so text files read back with ReadAllText
        /// compare equal.
        /// </summary>
        public Package Add(string part, string relativePath, string content)
        {
            return Add(part, relativePath, Encoding.UTF8.GetBytes(content));
        }

        /// <summary>
        /// Lowercase hex MD5, the same 32-character form the programs compute, so listed values
        /// match unchanged files.
        /// </summary>
        public static string MD5Of(byte[] content)
        {
            using (MD5 md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(content).Select(b => b.ToString("x2")));
        }

        string Listing(bool downloaded)
        {
            // Values are concatenated without escaping, so they must hold no &, < or >.
            StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"GBK\"?><KPRJ><URL>http://update.example</URL>");
            if (downloaded) xml.Append("<DownloadStatus>2</DownloadStatus>");
            foreach (string part in new[] { "KP", "DC" })
            {
                string version = part == "KP" ? KPVersion : DCVersion;
                string desc = part == "KP" ? KPDesc : DCDesc;
                xml.Append("<" + part + ">");
                // UpdateType belongs only to the KP part. A null UpdateType or description omits
                // that element entirely, which lets tests exercise the programs' handling of
                // missing values.
                if (part == "KP" && UpdateType != null) xml.Append("<UpdateType>" + UpdateType + "</UpdateType>");
                xml.Append("<Version>" + version + "</Version>");
                if (desc != null) xml.Append("<VerDesc>" + desc + "</VerDesc>");
                xml.Append("<FileList>");
                foreach (var f in files.Where(f => f.Item1 == part))
                    xml.Append("<SoftFileInfo><FileName>" + f.Item2.Split('\\').Last() + "</FileName><RelativePath>" + f.Item2
                        + "</RelativePath><CRCValue>" + MD5Of(f.Item3) + "</CRCValue>" + (downloaded ? "<DownStatus>2</DownStatus>" : "") + "</SoftFileInfo>");
                xml.Append("</FileList></" + part + ">");
            }
            return xml.Append("</KPRJ>").ToString();
        }

        /// <summary>The files under upload/KPM|DCM/version on the server, the listing and cf beside download.exe.</summary>
        public void Publish(ProgramFolder folder)
        {
            foreach (var f in files)
                folder.Write(Path.Combine(folder.Site, "upload", f.Item1 + "M", f.Item1 == "KP" ? KPVersion : DCVersion, f.Item2), f.Item3);
            Leave(folder, false);
        }

        /// <summary>A complete download, as update.exe finds it.</summary>
        public void Downloaded(ProgramFolder folder)
        {
            foreach (var f in files)
                folder.Write(folder.File("updatefiles\\" + f.Item1 + "\\" + f.Item2), f.Item3);
            Leave(folder, true);
        }

        /// <summary>The listing and cf in updatefiles.</summary>
        void Leave(ProgramFolder folder, bool downloaded)
        {
            folder.Write(folder.File("updatefiles\\downloadfile.xml"), Encoding.UTF8.GetBytes(Listing(downloaded)));
            // cf holds three newline-ended lines, which show up again in the programs' reports.
            folder.Write(folder.File("updatefiles\\cf"), Encoding.UTF8.GetBytes("110101199001011234\n7\n3301\n"));
        }
    }

    /// <summary>
    /// A program folder in a fresh temporary place, with the site folder of a stand-in server beside it.
    /// It starts the real exes there with mono under the test run's display, and ends all it started.
    /// </summary>
    class ProgramFolder : IDisposable
    {
        /// <summary>
        /// Found by walking up from the test's base directory until a folder containing stubs
        /// appears.
        /// </summary>
        public static readonly string Repo = FindRepo();
        public static readonly string HostProgram = Path.Combine(Repo, "stubs", "HostProgram", "bin", "HostProgram.exe");
        /// <summary>
        /// A new GUID per folder keeps runs from colliding and lets Dispose delete the whole tree.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "updtest-" + Guid.NewGuid().ToString("N"));
        public readonly string Dir, Site;
        public readonly Dictionary<string, string> Env = new Dictionary<string, string>();
        readonly List<Process> processes = new List<Process>();
        /// <summary>
        /// Each folder gets its own port, chosen once at construction.
        /// </summary>
        int proxyPort = FreePort();

        static string FindRepo()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir.TrimEnd('/', '\\'));
            return dir;
        }

        static int FreePort()
        {
            // Binding to port 0 lets the OS pick an unused port. The listener is stopped at once
            // so the server can bind that port later.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <param name="exe">download.exe or update.exe, copied from the build into the folder</param>
        public ProgramFolder(string exe)
        {
            Dir = Path.Combine(Root, "prog");
            Site = Path.Combine(Root, "site");
            Directory.CreateDirectory(Dir);
            Directory.CreateDirectory(Site);
            // The program under test is copied from the test run's own output directory.
            System.IO.File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe), File(exe));
        }

        public string File(string relativePath)
        {
            // Listing paths use backslashes; they are turned into the host separator so the same
            // relative path works on Linux.
            return Path.Combine(Dir, relativePath.Replace('\\', Path.DirectorySeparatorChar));
        }

        public void Write(string path, byte[] content)
        {
            path = path.Replace('\\', Path.DirectorySeparatorChar);
            // Missing parent directories are created first, so deep package paths need no setup.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllBytes(path, content);
        }

        /// <summary>The HostProgram stand-in under the name that the program looks for.</summary>
        public void Host(string relativePath)
        {
            Write(File(relativePath), System.IO.File.ReadAllBytes(HostProgram));
        }

        public string Read(string path)
        {
            // A missing file reads as "", which checks such as Equal("", f.Started) rely on before
            // anything is written.
            return System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path) : "";
        }

        public string Log { get { return Read(File("Update.log")); } }
        public string Started { get { return Read(File("started.txt")); } }
        public string Reports { get { return Read(Path.Combine(Site, "reports.log")); } }

        public XmlDocument Listing()
        {
            XmlDocument doc = new XmlDocument();
            // LoadXml throws when the listing file is missing, because Read then returns an empty
            // string.
            doc.LoadXml(Read(File("updatefiles\\downloadfile.xml")));
            return doc;
        }

        Process Run(string exe, string args, bool readOutput)
        {
            // Each program runs under mono with its path quoted, so folders with spaces still
            // work. Output is redirected only when the caller will read it.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + args);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = readOutput;
            info.WorkingDirectory = Dir;
            // MONO_IOMAP=all lets the programs' Windows-style paths, with backslashes and any
            // letter case, resolve on Linux.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            // All HTTP traffic goes through the folder's port, so requests reach the local server,
            // or are refused when none is running.
            info.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + proxyPort;
            // Test-specific variables are applied last and can override the two above.
            foreach (var e in Env) info.EnvironmentVariables[e.Key] = e.Value;
            Process p = Process.Start(info);
            // Tracked so that Dispose can kill the process even if a test fails midway.
            processes.Add(p);
            return p;
        }

        /// <summary>The stand-in update server on the proxy port, serving Site; without it the port refuses.</summary>
        public void StartServer()
        {
            Process server = Run(Path.Combine(Repo, "stubs", "UpdateServer", "bin", "UpdateServer.exe"), proxyPort + " \"" + Site + "\"", true);
            // Blocks until the server prints its first line, so no program starts before the
            // server listens.
            Assert.StartsWith("listening", server.StandardOutput.ReadLine());
            // The rest of the output is drained on a background thread, so the server never stalls
            // on a full pipe and the thread does not hold up the test run's exit.
            new Thread(() => server.StandardOutput.ReadToEnd()) { IsBackground = true }.Start();
        }

        public Process Start(string exe, string arg = "")
        {
            return Run(File(exe), arg, false);
        }

        public static void Exits(Process p, int seconds = 60)
        {
            // The timeout fails the test instead of hanging it; Dispose then kills the process.
            Assert.True(p.WaitForExit(seconds * 1000), "the program did not end in " + seconds + " s");
        }

        /// <summary>Waits, bounded, until the condition holds.</summary>
        public static void Until(Func<bool> condition, string what, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // The condition is checked before the deadline, so one that already holds returns at
            // once. Otherwise it polls every 200 ms and fails with the given description once time
            // runs out.
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out waiting for " + what);
                Thread.Sleep(200);
            }
        }

        public void Dispose()
        {
            foreach (Process p in processes)
            {
                // Errors from processes that have already ended are ignored. Each process gets up
                // to 5 s to end before the folder is deleted.
                try { if (!p.HasExited) p.Kill(); p.WaitForExit(5000); } catch (Exception) { }
            }
            // A failed delete, such as one blocked by a file still held open, does not fail the
            // test.
            try { Directory.Delete(Root, true); } catch (Exception) { }
        }
    }

    /// <summary>The windows on the test run's display, as a person sees them: each Mono control is an X window named by its text.</summary>
    class Win
    {
        public string Id, Name;
        public int X, Y, Width, Height;

        public static List<Win> All()
        {
            string tree = Tool("xwininfo", "-root -tree");
            // Each match reads an id, the quoted name, the size and then the absolute position. In
            // "0x1a \"OK\": (...)  75x23+0+177  +100+300", \S* skips the relative +0+177, giving X
            // 100 and Y 300. Singleline lets names containing line breaks, such as the notes text,
            // still match.
            return Regex.Matches(tree, "(0x[0-9a-f]+) \"(.*?)\": \\(.*?\\)\\s+(\\d+)x(\\d+)\\S*\\s+([+-]\\d+)([+-]\\d+)", RegexOptions.Singleline)
                .Cast<Match>().Select(m => new Win
                {
                    Id = m.Groups[1].Value, Name = m.Groups[2].Value,
                    Width = int.Parse(m.Groups[3].Value), Height = int.Parse(m.Groups[4].Value),
                    X = int.Parse(m.Groups[5].Value), Y = int.Parse(m.Groups[6].Value),
                }).ToList();
        }

        public static int ScreenWidth
        {
            get { return int.Parse(Regex.Match(Tool("xwininfo", "-root"), "Width: (\\d+)").Groups[1].Value); }
        }

        public static Win Wait(Func<Win, bool> match, string what, int seconds = 30)
        {
            Win found = null;
            // A matching window must also be viewable, so unmapped or hidden copies are skipped.
            ProgramFolder.Until(() => (found = All().FirstOrDefault(w => match(w) && w.Viewable)) != null, what, seconds);
            return found;
        }

        public static Win Wait(string name, int seconds = 30)
        {
            return Wait(w => w.Name == name, "a window \"" + name + "\"", seconds);
        }

        public bool Viewable
        {
            get { return Tool("xwininfo", "-id " + Id).Contains("IsViewable"); }
        }

        public void Click()
        {
            // The pointer moves 5 pixels inside the window's top-left corner and then presses
            // button 1.
            Tool("xdotool", "mousemove --window " + Id + " 5 5 click 1");
        }

        public string Props()
        {
            return Tool("xprop", "-id " + Id);
        }

        static string Tool(string file, string args)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, args);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            // Window names can hold Chinese text, so output is decoded as UTF-8.
            info.StandardOutputEncoding = Encoding.UTF8;
            using (Process p = Process.Start(info))
            {
                // Output is read to the end before waiting, so a large tree listing cannot fill
                // the pipe and deadlock the wait.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }
    }
}
