// Stand-in for the outside programs that update.exe starts (the DC package's OnlineUpdate.exe, the main
// program, the programs listed in temp\UpdateDesc.xml); copied under the name that each one needs.
// Appends its own file name and its arguments as one line to started.txt in its working directory, and
// exits with the code in HOSTPROGRAM_EXIT (0 when unset). Copies started together take turns at started.txt
// through started.lock, since an append here is not atomic between processes.
using System;
using System.IO;
using System.Reflection;
using System.Threading;

static class Program
{
    static int Main(string[] args)
    {
        string name = Path.GetFileName(Assembly.GetEntryAssembly().Location);
        while (true)
        {
            try { new FileStream("started.lock", FileMode.CreateNew).Dispose(); break; }
            catch (IOException) { Thread.Sleep(10); }
        }
        try { File.AppendAllText("started.txt", name + " " + string.Join(" ", args) + Environment.NewLine); }
        finally { File.Delete("started.lock"); }
        string code = Environment.GetEnvironmentVariable("HOSTPROGRAM_EXIT");
        return string.IsNullOrEmpty(code) ? 0 : int.Parse(code);
    }
}
