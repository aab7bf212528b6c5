// Stands in for the Arma 3 server: loads the extension and calls its exported functions, as callExtension does.
using System;
using System.Linq;
using System.Text;

namespace AH_Log
{
    class Program
    {
        /// <summary>
        /// Capacity passed with every call, matching the size the tests use for RvExtension.
        /// </summary>
        const int outputSize = 10240;

        static void Main(string[] args)
        {
            var output = new StringBuilder();
            // The version line is printed on every run, before any other call.
            DllEntry.RvExtensionVersion(output, outputSize);
            Console.WriteLine(output);
            // With "--args f a b", f becomes the function name and a, b the array arguments. The
            // return code is printed after the output.
            if (args.Length > 1 && args[0] == "--args")
            {
                output.Clear();
                string[] callArgs = args.Skip(2).ToArray();
                int code = DllEntry.RvExtensionArgs(output, outputSize, args[1], callArgs, callArgs.Length);
                Console.WriteLine(output);
                Console.WriteLine(code);
                return;
            }

            // Otherwise each argument is a separate RvExtension input, and the reused builder is
            // cleared before each call.
            foreach (var input in args)
            {
                output.Clear();
                DllEntry.RvExtension(output, outputSize, input);
                Console.WriteLine(output);
            }
        }
    }
}
