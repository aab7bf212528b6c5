// Stand-in for the ban service, which can't be reached here: bans.php answers the ids in bans.txt, then "end";
// auth.php is the licence check, so this stand-in always refuses.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace AH_Log
{
    public class BanService
    {
        static void Main(string[] args)
        {
            Start(args.Length > 0 ? args[0] : "http://127.0.0.1:8085/");
            Thread.Sleep(Timeout.Infinite);
        }

        public static void Start(string prefix)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var context = listener.GetContext();
                    string path = context.Request.Url.AbsolutePath;
                    string answer = "";
                    if (path.EndsWith("/bans.php"))
                        answer = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bans.txt")) + "end";
                    else if (path.EndsWith("/auth.php"))
                        answer = "Auth refused";
                    else
                        context.Response.StatusCode = 404;
                    byte[] body = Encoding.UTF8.GetBytes(answer);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }
    }
}
