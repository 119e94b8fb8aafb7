/*
 * Takes a map path as its only argument and prints each chat password the map's script listens
 * for, with the line and code of the action behind it. With no argument it prints usage and stops.
 */
using System;

namespace War3.Example
{
    /// <summary>
    /// 示例：像文件关联那样以地图路径启动，打印地图信息与密码
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("用法：mono Example.exe \"地图.w3x\"");
                return;
            }
            W3X w3x = new W3X(args[0]);
            foreach (PasswordInfo password in w3x.GetPassword())
            {
                JassCodeInfo code = w3x.GetPasswordFunctionCode(password.functionNmae);
                Console.WriteLine("密码：{0}（第{1}行）\r\n{2}\r\n", password.Password, code.Line, code.Code);
            }
        }
    }
}
