using System;
using System.IO;
using System.Text;
using Xunit;

namespace AH_Log
{
    public class DllEntryTests
    {
        /// <summary>
        /// Runs once for the class. Changing the current directory affects the whole test process.
        /// </summary>
        static DllEntryTests()
        {
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
            BanService.Start("http://127.0.0.1:8086/");
            Environment.SetEnvironmentVariable("AH_BAN_SERVICE", "http://127.0.0.1:8086");
        }

        static string Call(string input)
        {
            var output = new StringBuilder();
            DllEntry.RvExtension(output, 10240, input);
            return output.ToString();
        }

        [Fact]
        public void ReportsVersion()
        {
            var output = new StringBuilder();
            DllEntry.RvExtensionVersion(output, 32);
            Assert.Equal("Test-Extension v1.0", output.ToString());
        }

        [Theory]
        [InlineData("1", @"AH_Logs\surveilance.log")]
        [InlineData("2", @"AH_Logs\admin.log")]
        [InlineData("3", @"AH_Logs\connection.log")]
        public void WritesFixedLogs(string type, string file)
        {
            // Only the text after " - " and the CRLF ending are checked. Whatever precedes them is
            // left free.
            Assert.Equal("success", Call(type + "~seen " + type));
            Assert.EndsWith(" - seen " + type + "\r\n", File.ReadAllText(file));
        }

        [Fact]
        public void WritesNamedLog()
        {
            Assert.Equal("success", Call("5~named.log|hello"));
            Assert.EndsWith(" - hello\r\n", File.ReadAllText(@"AH_Logs\named.log"));
            // A type 5 payload with no '|' between file name and message is expected to be
            // rejected.
            Assert.Equal("Invalid arguments", Call("5~named.log"));
        }

        [Fact]
        public void WhitelistsAndUnbans()
        {
            File.Delete("ban.txt");
            // With ban.txt absent, the failure is expected to come back as text rather than as a
            // thrown exception.
            Assert.StartsWith("Dll exception: ", Call("4~111"));
            File.WriteAllText("ban.txt", "222 cheat\r\n333 spam\r\n");
            Assert.Equal("success", Call("4~222"));
            // The whitelisted id is expected as its own CRLF-ended line.
            Assert.Contains("222\r\n", File.ReadAllText(@"AH_Logs\ban_whitelist.txt"));
            Assert.Equal(" cheat\r\n333 spam\r\n", File.ReadAllText("ban.txt"));
        }

        [Fact]
        public void ChecksBansAndWhitelist()
        {
            Assert.Equal("true", Call("6~76561198000000001"));
            Assert.Equal("false", Call("6~76561198000000003"));
            // ban.txt must exist for the type 4 call. That call should then make this id read
            // false.
            File.WriteAllText("ban.txt", "");
            Call("4~76561198000000002");
            Assert.Equal("false", Call("6~76561198000000002"));
        }

        [Fact]
        public void AuthIsRefusedAndLogged()
        {
            Assert.Equal("Auth refused", Call("0~SERIAL-1"));
            Assert.Equal("Auth failed\r\n", File.ReadAllText(@"AH_Logs\auth.txt"));
        }

        [Fact]
        public void JoinsArrayArguments()
        {
            var output = new StringBuilder();
            // A return code of 0 is expected, with the array items joined without separators. The
            // function name does not appear in the output.
            Assert.Equal(0, DllEntry.RvExtensionArgs(output, 10240, "f", new[] { "a", "b" }, 2));
            Assert.Equal("ab", output.ToString());
        }

        [Fact]
        public void AnswersBadInput()
        {
            // Input without '~' and an unknown type number each get their own fixed reply.
            Assert.Equal("Error", Call("no separator"));
            Assert.Equal("Not found", Call("9~x"));
        }
    }
}
