// Stand-in for the two outside servers that PGCWatcher talks to, on 127.0.0.1 at the port given:
//  - the web server that receives posted .pgc files (PostUrl = http://127.0.0.1:PORT/post): it keeps
//    each posted pen file in FOLDER/received and answers PGC_OK, or PGC_INVALID_PGC when the body is not
//    a pen file (PGCDecoder's layout). A reply of the web application behind it is chosen by the path:
//    /post/REPLY answers REPLY (e.g. /post/PGC_NGMSG:busy, /post/ for an empty reply).
//  - the mailbox server (BoxURL = http://127.0.0.1:PORT/box): for mode=download&user=U&pass=P it
//    serves the .pgc files of FOLDER/box/U, oldest first, each once (header PGC_MODE: PGC, file name in
//    PGC_NAME), then MESSAGE:NO_PGC; MESSAGE:NO_USERID, MESSAGE:NO_USER_DIR and MESSAGE:WRONG_PASSWORD
//    (the password is the text of FOLDER/box/U/password) as the cases are, with PGC_MODE: MESSAGE.
// Usage: PenServer.exe PORT FOLDER
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace PenServer
{
    public class PenServer
    {
        private string folder;

        static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args[1]);
            Console.WriteLine("Listening on http://127.0.0.1:" + args[0] + "/ (post, box)");
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(int port, string folder)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            PenServer server = new PenServer();
            server.folder = folder;
            Thread thread = new Thread(delegate ()
            {
                while (listener.IsListening)
                {
                    try { server.Answer(listener.GetContext()); }
                    catch (HttpListenerException) { }
                    catch (ObjectDisposedException) { }
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return listener;
        }

        private void Answer(HttpListenerContext context)
        {
            byte[] body;
            using (MemoryStream ms = new MemoryStream())
            {
                context.Request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            string path = context.Request.Url.AbsolutePath;
            byte[] reply;
            if (path.StartsWith("/box"))
                reply = Mailbox(HttpUtility.ParseQueryString(Encoding.ASCII.GetString(body)), context.Response);
            else
                reply = Encoding.UTF8.GetBytes(Receive(path, body));

            context.Response.ContentLength64 = reply.Length;
            context.Response.OutputStream.Write(reply, 0, reply.Length);
            context.Response.Close();
        }

        private string Receive(string path, byte[] body)
        {
            if (body.Length < 4 || Encoding.ASCII.GetString(body, 0, 4) != "PGC1")
                return "PGC_INVALID_PGC";
            string received = Path.Combine(folder, "received");
            Directory.CreateDirectory(received);
            File.WriteAllBytes(Path.Combine(received, DateTime.Now.Ticks + ".pgc"), body);
            return path.StartsWith("/post/") ? HttpUtility.UrlDecode(path.Substring("/post/".Length)) : "PGC_OK";
        }

        private byte[] Mailbox(NameValueCollection form, HttpListenerResponse response)
        {
            response.AddHeader("PGC_MODE", "MESSAGE");
            string user = form["user"];
            if (form["mode"] != "download")
                return Encoding.UTF8.GetBytes("MESSAGE:UNKNOWN_MODE");
            if (string.IsNullOrEmpty(user))
                return Encoding.UTF8.GetBytes("MESSAGE:NO_USERID");
            string box = Path.Combine(Path.Combine(folder, "box"), user);
            if (user.IndexOfAny(Path.GetInvalidFileNameChars()) != -1 || user.StartsWith(".") || !Directory.Exists(box))
                return Encoding.UTF8.GetBytes("MESSAGE:NO_USER_DIR");
            string password = Path.Combine(box, "password");
            if (!File.Exists(password) || File.ReadAllText(password).Trim() != form["pass"])
                return Encoding.UTF8.GetBytes("MESSAGE:WRONG_PASSWORD");

            string[] files = Directory.GetFiles(box, "*.pgc");
            if (files.Length == 0)
                return Encoding.UTF8.GetBytes("MESSAGE:NO_PGC");
            Array.Sort(files, (a, b) => File.GetLastWriteTimeUtc(a).CompareTo(File.GetLastWriteTimeUtc(b)));
            byte[] pgc = File.ReadAllBytes(files[0]);
            File.Delete(files[0]);
            response.Headers.Set("PGC_MODE", "PGC");
            response.AddHeader("PGC_NAME", Path.GetFileName(files[0]));
            return pgc;
        }
    }
}
