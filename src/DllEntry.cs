/*
 * Acts as a native extension entry point. The single-string entry passes its input to
 * ProcessInput, which splits it on '~' into a numeric type code and a message. Depending on the
 * code, the message is appended to a log file, sent to a remote ban service for authentication,
 * added to the whitelist and stripped from ban.txt, or checked against the cached bans and the
 * whitelist. The ban list is downloaded once and kept in a static field, while the whitelist file
 * is read again on every check. The log folder and whitelist file are created if needed before
 * each request is handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace AH_Log
{
    public class DllEntry
    {
        /// <summary>
        /// Filled from the service only while empty, so after the first download that yields
        /// entries it is not refreshed for the life of the process.
        /// </summary>
        private static List<string> bans = new List<string>();
        private static List<string> whitelists = new List<string>();
        static string logFolder = "AH_Logs";
        /// <summary>
        /// Relative path, so it resolves against the process working directory.
        /// </summary>
        static string whitelistFile = logFolder + @"\ban_whitelist.txt";
        private static WebClient wc = new WebClient();
        /// <summary>
        /// Read once at type initialisation, falling back to a built-in address when the
        /// AH_BAN_SERVICE variable is unset.
        /// </summary>
        static string banService = Environment.GetEnvironmentVariable("AH_BAN_SERVICE") ?? "https://ban-service.example";

        [DllExport("RvExtensionVersion", CallingConvention = CallingConvention.Cdecl)]
        public static void RvExtensionVersion(StringBuilder output, int outputSize)
        {
            output.Append("Test-Extension v1.0");
        }

        [DllExport("RvExtension", CallingConvention = CallingConvention.Cdecl)]
        public static void RvExtension(StringBuilder output, int outputSize, [MarshalAs(UnmanagedType.LPStr)] string input)
        {
            // Every outcome, including error text, comes back as the string from ProcessInput.
            output.Append(ProcessInput(input));
        }

        [DllExport("RvExtensionArgs", CallingConvention = CallingConvention.Cdecl)]
        public static int RvExtensionArgs(StringBuilder output, int outputSize, [MarshalAs(UnmanagedType.LPStr)] string function,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr, SizeParamIndex = 4)] string[] args, int argCount)
        {
            // The function name is ignored and the arguments are joined with no separator, e.g.
            // {"a","b"} gives "ab" and returns 0.
            foreach (var s in args)
            {
                output.Append(s);
            }

            return 0;
        }

        static void WriteLog(string file,string log)
        {
            var fileName = "";
            // Three names map to fixed log files, and any other value is used as a file name
            // inside the log folder.
            if (file == "surveilance")
            {
                fileName = logFolder + "\\surveilance.log";
            }
            else if (file == "admin")
            {
                fileName = logFolder+"\\admin.log";
            }
            else if (file == "connection")
            {
                fileName = logFolder+ "\\connection.log";
            }
            else
            {
                fileName = logFolder + "\\" + file;
            }

            if (!System.IO.Directory.Exists(logFolder))
            {
                System.IO.Directory.CreateDirectory(logFolder);
            }
            
            if (!System.IO.File.Exists(fileName))
            {
                System.IO.File.Create(fileName).Dispose();
            }
            
           // Each entry starts with the local time in the current culture's default format and
           // ends with CRLF.
           System.IO.File.AppendAllText(fileName, DateTime.Now + " - " + log + "\r\n");
            
        }

        static string WebRequest(string url)
        {
            // Uses the shared WebClient, and any exception propagates to ProcessInput's catch.
            return wc.DownloadString(url);
        }
        
        static string ProcessInput(string input)
        {
            // "2~kicked player" gives type "2" and message "kicked player". Text after a second
            // '~' is dropped, and fewer than two parts returns "Error".
            string[] args = input.Split('~');
            if(args.Length<2)
                return "Error";
            string type = args[0];
            string message = args[1];

            if (!System.IO.Directory.Exists(logFolder))
            {
                System.IO.Directory.CreateDirectory(logFolder);
            }
            
            if (!System.IO.File.Exists(whitelistFile))
            {
                System.IO.File.Create(whitelistFile).Dispose();
            }

            try
            {
                if (type == "0")
                {
                    // The service reply is returned unchanged. Only a reply starting with
                    // "success" is logged as a success, and only then is the message recorded.
                    string res =WebRequest(banService + "/auth.php?sn=" + message);
                    string log = "Auth failed";
                    if(res.StartsWith("success"))
                        log = "Auth Success - "+message;
                    System.IO.File.AppendAllText(logFolder+"\\auth.txt",log+"\r\n");
                    return res;
                }
                else if (type == "1")
                {
                    WriteLog("surveilance",message);
                    return "success";
                }
                else if (type == "2")
                {
                    WriteLog("admin",message);
                    return "success";
                }
                else if (type == "3")
                {
                    WriteLog("connection",message);
                    return "success";
                }
                else if (type=="4")
                {
                    System.IO.File.AppendAllText(whitelistFile,message+"\r\n");
                    // ban.txt is read from the working directory, not the log folder, and every
                    // occurrence of the message text is removed from it.
                    string banstring= System.IO.File.ReadAllText("ban.txt");
                    banstring = banstring.Replace(message,"");
                    System.IO.File.WriteAllText("ban.txt",banstring);
                    return "success";
                }
                else if (type == "5")
                {
                    if(!message.Contains("|"))
                        return "Invalid arguments";
                    // Only the first two '|' parts are used, e.g. "kills.log|x died" writes "x
                    // died" to AH_Logs\kills.log.
                    string fileName = message.Split('|')[0];
                    string logMessage = message.Split('|')[1];
                    WriteLog(fileName,logMessage);
                    return "success";
                }
                else if (type == "6")
                {
                    if (bans.Count == 0)
                    {
                        // "end" is removed from the downloaded text, which is then split on '\n'
                        // only.
                        bans = new WebClient().DownloadString(banService + "/bans.php").Replace("end", "").Split('\n').ToList();
                    }
                    // Carriage returns are stripped so lines compare exactly, and a whitelisted
                    // name returns "false" even when it is also banned.
                    whitelists = System.IO.File.ReadAllText(whitelistFile).Replace("\r","").Split('\n').ToList();
                    if (whitelists.Contains(message))
                        return "false";
                    if (bans.Contains(message))
                        return "true";
                    return "false";
                }

                return "Not found";
            }
            catch (Exception e)
            {
                // Any network or file failure becomes a text reply rather than an exception thrown
                // back to the host.
                return "Dll exception: " + e.Message;
            }
        }

    }
}
