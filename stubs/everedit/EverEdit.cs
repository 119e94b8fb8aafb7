// EverEdit.exe 的替身：EverEdit 是 Windows 的文本编辑器，这里无法获得。
// 接受 W3X.StartEverEdit 的参数 -n<行号> -e65001 "<路径>"，用 $EDITOR（未设时为 vi）在终端打开文件的该行，等它退出。
using System;
using System.Diagnostics;

namespace EverEdit
{
    class Program
    {
        static int Main(string[] args)
        {
            string line = "0";
            string path = "";
            foreach (string arg in args)
            {
                if (arg.StartsWith("-n"))
                {
                    line = arg.Substring(2);
                }
                else if (!arg.StartsWith("-e"))
                {
                    path = arg.Replace('\\', '/');
                }
            }
            string editor = Environment.GetEnvironmentVariable("EDITOR");
            ProcessStartInfo startInfo = new ProcessStartInfo("/bin/sh");
            startInfo.Arguments = "-c '" + (string.IsNullOrEmpty(editor) ? "vi" : editor) + " \"$@\"' sh +" + line + " \"" + path + "\"";
            startInfo.UseShellExecute = false;
            Process process = Process.Start(startInfo);
            process.WaitForExit();
            return process.ExitCode;
        }
    }
}
