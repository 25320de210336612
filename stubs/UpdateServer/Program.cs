// Stand-in for the update server that download.exe and update.exe talk to (not part of the product).
// Usage: mono UpdateServer.exe PORT FOLDER. Point the programs at it with http_proxy=http://127.0.0.1:PORT.
// GET serves FOLDER/<path> (404 where there is none); POST .../ClientDownloadStatusDeal decrypts the
// status report, writes its INPUT XML as one line to the output and to FOLDER/reports.log, and answers
// the encrypted <OUTPUT><SLZT>1</SLZT></OUTPUT> in base64.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

static class Program
{
    static readonly Encoding Gbk = Encoding.GetEncoding("GBK");

    static byte[] Crypt(byte[] data, bool encrypt)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = Gbk.GetBytes("AES_KEY_16_BYTES");
            aes.IV = Gbk.GetBytes("AES_IV_16_BYTES_");
            ICryptoTransform t = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor();
            return t.TransformFinalBlock(data, 0, data.Length);
        }
    }

    static void Main(string[] args)
    {
        string folder = Path.GetFullPath(args[1]);
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://*:" + args[0] + "/");
        listener.Start();
        Console.WriteLine("listening on " + args[0] + ", serving " + folder);
        while (true)
        {
            HttpListenerContext ctx = listener.GetContext();
            try
            {
                Answer(ctx, folder);
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
                ctx.Response.StatusCode = 500;
            }
            ctx.Response.Close();
        }
    }

    static void Answer(HttpListenerContext ctx, string folder)
    {
        string path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath);
        byte[] body;
        if (ctx.Request.HttpMethod == "POST" && path.EndsWith("/ClientDownloadStatusDeal"))
        {
            MemoryStream ms = new MemoryStream();
            ctx.Request.InputStream.CopyTo(ms);
            string input = Gbk.GetString(Crypt(ms.ToArray(), false)).Replace("\r", "").Replace("\n", "");
            Console.WriteLine(input);
            File.AppendAllText(Path.Combine(folder, "reports.log"), input + Environment.NewLine, Encoding.UTF8);
            byte[] reply = Crypt(Gbk.GetBytes("<?xml version=\"1.0\" encoding=\"GBK\"?><OUTPUT><SLZT>1</SLZT></OUTPUT>"), true);
            body = Encoding.ASCII.GetBytes(Convert.ToBase64String(reply));
        }
        else
        {
            string file = Path.GetFullPath(Path.Combine(folder, path.TrimStart('/')));
            if (!File.Exists(file))
            {
                Console.WriteLine("404 " + path);
                ctx.Response.StatusCode = 404;
                return;
            }
            Console.WriteLine("GET " + path);
            body = File.ReadAllBytes(file);
        }
        ctx.Response.ContentLength64 = body.Length;
        ctx.Response.OutputStream.Write(body, 0, body.Length);
    }
}
