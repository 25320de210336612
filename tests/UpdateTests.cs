/*
 * Runs update.exe end to end against a finished download that Package.Downloaded leaves in
 * updatefiles. HostProgram's bytes stand in for every program the update may start. Tests check
 * what is copied into the program folder, what gets started (through started.txt), what is logged
 * and reported, and whether updatefiles is removed. They also check how the window behaves in
 * silent mode or on failure.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace Tests
{
    /// <summary>update.exe run for real in a program folder that holds a finished download.</summary>
    public class UpdateTests
    {
        /// <summary>
        /// The argument for a run with no visible window, as the opacity test checks.
        /// </summary>
        const string Silent = "client~7:1";
        /// <summary>
        /// Read once; packaged executables carry these bytes, so their starts can be seen in
        /// started.txt.
        /// </summary>
        static readonly byte[] Host = File.ReadAllBytes(ProgramFolder.HostProgram);

        [Fact]
        public void VerifiedDownloadIsInstalledReportedAndCleanedUp()
        {
            using (ProgramFolder f = new ProgramFolder("update.exe"))
            {
                // update.exe needs the main program present so it can start it after installing.
                f.Host("C51InvoiceAssist.exe");
                new Package().Add("KP", "app\\main.dll", "3.1.0").Add("KP", "app\\plugins\\tool.dll", "tool")
                    .Add("DC", "OnlineUpdate.exe", Host).Downloaded(f);
                f.StartServer();
                ProgramFolder.Exits(f.Start("update.exe", Silent));

                // KP files listed under app\ are installed at the program folder root:
                // app\main.dll becomes main.dll, and app\plugins\tool.dll becomes
                // plugins\tool.dll.
                Assert.Equal("3.1.0", f.Read(f.File("main.dll")));
                Assert.Equal("tool", f.Read(f.File("plugins\\tool.dll")));
                Assert.False(Directory.Exists(f.File("updatefiles")));
                ProgramFolder.Until(() => f.Started.Contains("C51InvoiceAssist.exe"), "the main program");
                // The DC part's OnlineUpdate.exe must run exactly once.
                Assert.Single(f.Started.Split('\n'), line => line.StartsWith("OnlineUpdate.exe"));
                // ZTLX 2 marks the report sent when the update is done; it carries the listed
                // versions and the cf area value.
                ProgramFolder.Until(() => f.Reports.Contains("<ZTLX>2</ZTLX>"), "the update done report");
                Assert.Contains("<DCMBBH>2.2.0</DCMBBH><KPMBBH>3.1.0</KPMBBH><DQBH>3301</DQBH>", f.Reports);
            }
        }

        [Fact]
        public void UpdateDescRunsThePackagesProgramsAndRunMainZeroKeepsTheMainProgramDown()
        {
            using (ProgramFolder f = new ProgramFolder("update.exe"))
            {
                f.Host("C51InvoiceAssist.exe");
                // UpdateDesc.xml names one program in ExecFilesBegin and one in ExecFilesEnd, and
                // both must run. runMain 0 keeps the main program from being started.
                new Package().Add("KP", "app\\main.dll", "3.1.0").Add("KP", "temp\\first.exe", Host).Add("KP", "temp\\last.exe", Host)
                    .Add("KP", "temp\\UpdateDesc.xml", "<Configuration><runMain>0</runMain><ExecFilesBegin><File>temp\\first.exe</File></ExecFilesBegin>"
                        + "<ExecFilesEnd><File>temp\\last.exe</File></ExecFilesEnd></Configuration>").Downloaded(f);
                f.StartServer();
                ProgramFolder.Exits(f.Start("update.exe", Silent));

                ProgramFolder.Until(() => f.Started.Contains("first.exe") && f.Started.Contains("last.exe"), "the package's programs");
                Assert.DoesNotContain("C51InvoiceAssist.exe", f.Log);
                Assert.DoesNotContain("C51InvoiceAssist.exe", f.Started);
            }
        }

        [Fact]
        public void SilentArgumentMakesTheWindowTransparentAndKeepsItOffTheTaskbar()
        {
            using (ProgramFolder f = new ProgramFolder("update.exe"))
            {
                new Package().Add("KP", "app\\main.dll", "3.1.0").Downloaded(f);
                f.Start("update.exe", Silent);
                Win.Wait("正在更新软件...");

                // Every X window titled 软件升级 must have opacity 0, and at least one must carry the
                // skip-taskbar state.
                var windows = Win.All().Where(w => w.Name == "软件升级").Select(w => w.Props()).ToList();
                Assert.NotEmpty(windows);
                Assert.All(windows, props => Assert.Contains("_NET_WM_WINDOW_OPACITY(CARDINAL) = 0", props));
                Assert.Contains(windows, props => props.Contains("_NET_WM_STATE_SKIP_TASKBAR"));
            }
        }

        [Fact]
        public void FileWithAWrongMD5FailsTheUpdate()
        {
            using (ProgramFolder f = new ProgramFolder("update.exe"))
            {
                f.Host("C51InvoiceAssist.exe");
                new Package().Add("KP", "app\\main.dll", "3.1.0").Add("KP", "app\\bad.dll", "good").Downloaded(f);
                // Overwriting after Downloaded leaves the listed MD5 describing "good", so the
                // staged file no longer matches.
                f.Write(f.File("updatefiles\\KP\\app\\bad.dll"), System.Text.Encoding.UTF8.GetBytes("tampered"));
                Process update = f.Start("update.exe", Silent);
                Win.Wait("提示");

                // While the 提示 box is up, the listing already records the failure and the bad file
                // is gone. After OK, nothing is installed, updatefiles is removed and the main
                // program still starts.
                XmlDocument listing = f.Listing();
                Assert.Equal("1", listing.SelectSingleNode("KPRJ/DownloadStatus").InnerText);
                Assert.Equal("0", listing.SelectSingleNode("//SoftFileInfo[RelativePath='app\\bad.dll']/DownStatus").InnerText);
                Assert.False(File.Exists(f.File("updatefiles\\KP\\app\\bad.dll")));
                Win.Wait("OK").Click();
                ProgramFolder.Exits(update);
                Assert.False(File.Exists(f.File("main.dll")));
                Assert.False(Directory.Exists(f.File("updatefiles")));
                ProgramFolder.Until(() => f.Started.Contains("C51InvoiceAssist.exe"), "the main program");
            }
        }

        [Fact]
        public void FailingDCUpdaterIsShownAndCarriedIntoTheNotes()
        {
            using (ProgramFolder f = new ProgramFolder("update.exe"))
            {
                // HOSTPROGRAM_EXIT is set in the environment of every program this folder starts,
                // including the packaged OnlineUpdate.exe.
                f.Env["HOSTPROGRAM_EXIT"] = "3";
                new Package().Add("KP", "app\\main.dll", "3.1.0").Add("DC", "OnlineUpdate.exe", Host).Downloaded(f);
                f.StartServer();
                // Started without the silent argument, so the failure text and the notes are
                // visible.
                Process update = f.Start("update.exe");
                Win.Wait("底层更新失败，请重试...");

                Win notes = Win.Wait(w => w.Name.StartsWith("软件（3.1.0）"), "the version notes");
                // The failure message comes after both version notes.
                Assert.Equal("软件（3.1.0）更新说明：\n修复若干问题\n\n底层（2.2.0）更新说明：\n底层驱动更新\n\n底层更新失败，请重试...", notes.Name);
                Win.Wait("确定").Click();
                ProgramFolder.Exits(update);
            }
        }

        [Fact]
        public void UpdateExeAndPathsOutsideTheProgramFolderAreNotCopied()
        {
            using (ProgramFolder f = new ProgramFolder("update.exe"))
            {
                // The running update.exe must come out unchanged even though the package carries a
                // different one.
                byte[] running = File.ReadAllBytes(f.File("update.exe"));
                new Package().Add("KP", "app\\update.exe", "new").Add("KP", "app\\..\\outside.dll", "outside")
                    .Add("KP", "app\\main.dll", "3.1.0").Downloaded(f);
                f.StartServer();
                ProgramFolder.Exits(f.Start("update.exe", Silent));

                Assert.Equal("3.1.0", f.Read(f.File("main.dll")));
                Assert.Equal(running, File.ReadAllBytes(f.File("update.exe")));
                Assert.False(File.Exists(Path.Combine(f.Root, "outside.dll")));
                // A path that climbs out of the folder is skipped and logged instead of copied.
                Assert.Contains("updateKP skip path:app\\..\\outside.dll", f.Log);
            }
        }
    }
}
