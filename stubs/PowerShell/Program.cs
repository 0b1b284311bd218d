// Stand-in for Windows PowerShell (a host program that can't be had here). Started by DeviceConfig as
// PowerShell.exe, it runs nothing: it writes the arguments and the script it was given to its output and
// appends them to PowerShell.stub.log in the working folder, then exits 0.
using System;
using System.IO;

namespace PowerShellStub
{
    class Program
    {
        static int Main(string[] args)
        {
            string text = "PowerShell stand-in started with " + args.Length + " argument(s):" + Environment.NewLine
                + string.Join(Environment.NewLine, args) + Environment.NewLine;
            Console.Write(text);
            File.AppendAllText(Path.Combine(Environment.CurrentDirectory, "PowerShell.stub.log"), text);
            return 0;
        }
    }
}
