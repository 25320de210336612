/*
 * Runs download.exe end to end in a temporary program folder. Each test publishes a Package to the
 * server's site folder and a listing beside the program, and may start the local server. It then
 * checks the fetched files, the rewritten downloadfile.xml, Update.log, started.txt, the server's
 * reports or the windows on screen. Tests that start no server see every request refused, which
 * keeps the program in its retries long enough to inspect its window. Disposing each folder kills
 * whatever it started.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using Xunit;

namespace Tests
{
    /// <summary>download.exe run for real in a program folder, against the stand-in server.</summary>
    public class DownloadTests
    {
        /// <summary>
        /// 254 and 255 never occur in valid UTF-8, so a download that decoded and re-encoded the
        /// file as text would fail the byte comparison.
        /// </summary>
        static readonly byte[] Driver = { 0, 1, 2, 254, 255 };

        [Fact]
        public void ForcedDownloadFetchesEveryFileAndMarksTheListing()
        {
            using (ProgramFolder f = new ProgramFolder("download.exe"))
            {
                // download.exe needs an update.exe beside it to hand on to; Host writes
                // HostProgram's bytes there under that name.
                f.Host("update.exe");
                // The package's default UpdateType "2" lets the download run without a prompt. The
                // two KP files and one DC file give the total of 3 checked below.
                new Package().Add("KP", "app\\main.dll", "主程序 3.1.0").Add("KP", "app\\plugins\\tool.dll", "tool")
                    .Add("DC", "driver.bin", Driver).Publish(f);
                f.StartServer();
                ProgramFolder.Exits(f.Start("download.exe"));

                Assert.Equal("主程序 3.1.0", f.Read(f.File("updatefiles\\KP\\app\\main.dll")));
                Assert.Equal("tool", f.Read(f.File("updatefiles\\KP\\app\\plugins\\tool.dll")));
                Assert.Equal(Driver, File.ReadAllBytes(f.File("updatefiles\\DC\\driver.bin")));
                XmlDocument listing = f.Listing();
                // After a full download the listing is rewritten with DownloadStatus 2, the file
                // count, and DownStatus 2 on every entry.
                Assert.Equal("2", listing.SelectSingleNode("KPRJ/DownloadStatus").InnerText);
                Assert.Equal("3", listing.SelectSingleNode("KPRJ/TotalFilesCount").InnerText);
                Assert.Equal(new[] { "2", "2", "2" }, listing.SelectNodes("//DownStatus").Cast<XmlNode>().Select(n => n.InnerText));
            }
        }

        [Fact]
        public void AskedDownloadFetchesOnlyAfterYes()
        {
            // Each answer gets a fresh folder, so the "No" run cannot leave files behind for the
            // "Yes" run to find.
            foreach (string answer in new[] { "No", "Yes" })
            {
                using (ProgramFolder f = new ProgramFolder("download.exe"))
                {
                    f.Host("update.exe");
                    // UpdateType "0" makes download.exe ask first, in a box titled 升级提示.
                    new Package { UpdateType = "0" }.Add("KP", "app\\main.dll", "3.1.0").Publish(f);
                    f.StartServer();
                    Process download = f.Start("download.exe");
                    Win.Wait("升级提示");
                    Win.Wait(answer).Click();
                    ProgramFolder.Exits(download);
                    Assert.Equal(answer == "Yes", File.Exists(f.File("updatefiles\\KP\\app\\main.dll")));
                    if (answer == "No")
                    {
                        // The pause gives a late start of update.exe time to show up before
                        // started.txt is checked as empty.
                        Thread.Sleep(3000);
                        Assert.Equal("", f.Started);
                    }
                }
            }
        }

        [Fact]
        public void BeginDownloadIsReportedWithTheMachineAndTheVersions()
        {
            using (ProgramFolder f = new ProgramFolder("download.exe"))
            {
                f.Host("update.exe");
                new Package().Add("DC", "driver.bin", Driver).Publish(f);
                f.StartServer();
                ProgramFolder.Exits(f.Start("download.exe"));

                // Reports are read from reports.log in the site folder, one per line; ZTLX 0 marks
                // the begin-download report.
                ProgramFolder.Until(() => f.Reports.Contains("<ZTLX>0</ZTLX>"), "the begin download report");
                string report = f.Reports.Split('\n').First(line => line.Contains("<ZTLX>0</ZTLX>"));
                // NSRSBH, KPJH and DQBH carry the three lines of the cf file that Package writes,
                // and DCMBBH and KPMBBH carry the two listed versions.
                Assert.Contains("<NSRSBH>110101199001011234</NSRSBH><KPJH>7</KPJH>", report);
                Assert.Contains("<DCMBBH>2.2.0</DCMBBH><KPMBBH>3.1.0</KPMBBH><DQBH>3301</DQBH>", report);
            }
        }

        [Fact]
        public void UpdateExeOfThePackageIsPutBesideAndStartedWithTheArgument()
        {
            using (ProgramFolder f = new ProgramFolder("download.exe"))
            {
                new Package().Add("KP", "app\\update.exe", File.ReadAllBytes(ProgramFolder.HostProgram)).Publish(f);
                f.StartServer();
                ProgramFolder.Exits(f.Start("download.exe", "client~7:0"));

                ProgramFolder.Until(() => f.Started.Contains("update.exe client~7:0"), "update.exe started with the argument");
                Assert.True(File.Exists(f.File("update.exe")));
            }
        }

        [Fact]
        public void FileThatFailsItsMD5OrIsMissingIsGivenUpAndNothingIsHandedOn()
        {
            using (ProgramFolder f = new ProgramFolder("download.exe"))
            {
                f.Host("update.exe");
                byte[] installed = File.ReadAllBytes(f.File("update.exe"));
                // The listed MD5 is of the installed bytes plus 1, but the server then serves them
                // plus 2, so the fetched file fails its check. Deleting driver.bin from the site
                // makes the second file missing.
                new Package().Add("KP", "app\\update.exe", installed.Concat(new byte[] { 1 }).ToArray()).Add("DC", "driver.bin", Driver).Publish(f);
                f.Write(Path.Combine(f.Site, "upload\\KPM\\3.1.0\\app\\update.exe"), installed.Concat(new byte[] { 2 }).ToArray());
                File.Delete(Path.Combine(f.Site, "upload", "DCM", "2.2.0", "driver.bin"));
                f.StartServer();
                // Failed fetches are retried, so this run gets 90 s instead of the usual 60.
                ProgramFolder.Exits(f.Start("download.exe"), 90);

                Assert.Contains("文件下载失败：app\\update.exe", f.Log);
                Assert.Contains("文件下载失败：driver.bin", f.Log);
                Assert.False(File.Exists(f.File("updatefiles\\KP\\app\\update.exe")));
                // A failed file must leave no staged copy and must leave the installed update.exe
                // byte for byte as it was.
                Assert.Equal(installed, File.ReadAllBytes(f.File("update.exe")));
                XmlDocument listing = f.Listing();
                // DownloadStatus 1 and DownStatus 0 record the failure, in place of the 2s of a
                // complete run.
                Assert.Equal("1", listing.SelectSingleNode("KPRJ/DownloadStatus").InnerText);
                Assert.Equal(new[] { "0", "0" }, listing.SelectNodes("//DownStatus").Cast<XmlNode>().Select(n => n.InnerText));
                Thread.Sleep(3000);
                Assert.Equal("", f.Started);
            }
        }

        // The three tests below start no server: each fetch fails and is tried five times, 5 s apart, so the window stays open.
        [Fact]
        public void UpdateNotesShowBothVersionsBelowTheWindow()
        {
            using (ProgramFolder f = new ProgramFolder("download.exe"))
            {
                // DCDesc null leaves VerDesc out of the DC part, and the notes then show 暂无说明。 for
                // it.
                new Package { DCDesc = null }.Add("KP", "app\\main.dll", "3.1.0").Publish(f);
                f.Start("download.exe");
                Win main = Win.Wait("版本更新中");
                Win.Wait("更新说明").Click();

                // A Mono text box appears as an X window named by its text, so the notes are
                // matched through the window name.
                Win notes = Win.Wait(w => w.Name.Contains("（3.1.0）更新说明："), "the update notes");
                Assert.EndsWith("（3.1.0）更新说明：\n修复若干问题\n\n底层（2.2.0）更新说明：\n暂无说明。\n\n", notes.Name);
                // The notes dialog's top edge must sit exactly on the main window's bottom edge.
                Assert.Equal(main.Y + main.Height, notes.Y);
            }
        }

        [Fact]
        public void DetailsButtonShrinksTheWindowAndRestoresIt()
        {
            using (ProgramFolder f = new ProgramFolder("download.exe"))
            {
                new Package().Add("KP", "app\\main.dll", "3.1.0").Publish(f);
                f.Start("download.exe");
                int full = Win.Wait("版本更新中").Height;

                Win.Wait("隐藏明细").Click();
                // Hiding details must shrink the height, and showing them must restore the exact
                // original height and the button's old text.
                Win.Wait(w => w.Name == "版本更新中" && w.Height < full, "a smaller window");
                Win.Wait("显示明细").Click();
                Win.Wait(w => w.Name == "版本更新中" && w.Height == full, "the full window");
                Win.Wait("隐藏明细");
            }
        }

        [Fact]
        public void SilentArgumentPutsTheWindowOffScreen()
        {
            using (ProgramFolder f = new ProgramFolder("download.exe"))
            {
                new Package().Add("KP", "app\\main.dll", "3.1.0").Publish(f);
                f.Start("download.exe", "client~7:1");
                // With the silent argument the window starts at or beyond the right edge of the
                // screen.
                Assert.True(Win.Wait("版本更新中").X >= Win.ScreenWidth);
            }
        }

        [Fact]
        public void InstalledFileWithTheSameMD5IsLeftOutOfTheListing()
        {
            using (ProgramFolder f = new ProgramFolder("download.exe"))
            {
                f.Host("update.exe");
                // same.dll goes into the program folder itself, where app\same.dll resolves, with
                // the same UTF-8 bytes as the package. Its MD5 therefore matches and the file is
                // skipped.
                f.Write(f.File("same.dll"), Encoding.UTF8.GetBytes("same"));
                new Package().Add("KP", "app\\same.dll", "same").Add("KP", "app\\new.dll", "new").Publish(f);
                f.StartServer();
                ProgramFolder.Exits(f.Start("download.exe"));

                // Only the entry that differs stays in the listing.
                Assert.Equal(new[] { "app\\new.dll" }, f.Listing().SelectNodes("//RelativePath").Cast<XmlNode>().Select(n => n.InnerText));
                Assert.False(File.Exists(f.File("updatefiles\\KP\\app\\same.dll")));
                Assert.Equal("new", f.Read(f.File("updatefiles\\KP\\app\\new.dll")));
            }
        }

        [Fact]
        public void ListingWithNothingNewIsDeleted()
        {
            using (ProgramFolder f = new ProgramFolder("download.exe"))
            {
                f.Host("update.exe");
                f.Write(f.File("same.dll"), Encoding.UTF8.GetBytes("same"));
                new Package().Add("KP", "app\\same.dll", "same").Publish(f);
                f.StartServer();
                ProgramFolder.Exits(f.Start("download.exe"));

                // When every listed file is already installed, the listing file is removed rather
                // than kept empty.
                Assert.False(File.Exists(f.File("updatefiles\\downloadfile.xml")));
                Assert.False(File.Exists(f.File("updatefiles\\KP\\app\\same.dll")));
            }
        }

        [Fact]
        public void RelativePathLeavingKPIsRefusedAndLogged()
        {
            using (ProgramFolder f = new ProgramFolder("download.exe"))
            {
                f.Host("update.exe");
                // Resolved under updatefiles\KP, this path would climb up to the program folder,
                // which is why evil.dll must not appear there. The valid entry is still fetched.
                new Package().Add("KP", "..\\..\\evil.dll", "evil").Add("KP", "app\\main.dll", "3.1.0").Publish(f);
                f.StartServer();
                ProgramFolder.Exits(f.Start("download.exe"));

                Assert.Contains("文件路径无效：..\\..\\evil.dll", f.Log);
                Assert.False(File.Exists(f.File("evil.dll")));
                Assert.Equal("3.1.0", f.Read(f.File("updatefiles\\KP\\app\\main.dll")));
                // After a refused path, update.exe is not started even though it is hosted.
                Assert.Equal("", f.Started);
            }
        }

        [Fact]
        public void MissingUpdateExeIsToldOnClose()
        {
            using (ProgramFolder f = new ProgramFolder("download.exe"))
            {
                // With no update.exe beside download.exe, the program shows a box that must be
                // clicked before it exits. The box can take up to 60 s to appear.
                new Package().Add("KP", "app\\main.dll", "3.1.0").Publish(f);
                f.StartServer();
                Process download = f.Start("download.exe");
                Win.Wait("OK", 60).Click();
                ProgramFolder.Exits(download);
                Assert.False(File.Exists(f.File("update.exe")));
            }
        }
    }
}
