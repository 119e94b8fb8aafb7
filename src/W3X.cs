using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Linq;


namespace War3
{
    /// <summary>
    /// 魔兽三编辑类
    /// </summary>
    public class W3X
    {
        public static System.Diagnostics.Process process = null;

        /// <summary>
        /// w3x全路径
        /// </summary>
        string w3xPath;

        public W3X(string w3xPath)
        {
            this.w3xPath = w3xPath;

            Console.WriteLine("地图名：{0}", GetMaspName());
            Console.WriteLine(GetW3I().ToString());
        }

        private Dictionary<string, string> wtsList;

        /// <summary>
        /// war3map.j
        /// </summary>
        string J
        {
            get
            {
                if (_j == "")
                {
                    _j = GetJ();
                    _j = FilterColor(_j);
                    foreach (var v in GetWts())
                    {
                        _j = _j.Replace(String.Format(@"""TRIGSTR_{0:000}""", int.Parse(v.Key)), v.Value);
                    }
                }
                return _j;
            }
            set
            {
                _j = value;
            }
        }
        private string JPath = "";
        /// <summary>
        /// war3map.j
        /// </summary>
        private string _j = "";
        /// <summary>
        /// 解析字符串
        /// </summary>
        public string BufferToString(byte[] buffer,ref int index) 
        {
            buffer = buffer.Skip(index).ToArray();
            for (int i = 0; i < buffer.Length; i++)
            {
                if (buffer[i] == 0)
                {
                    index = index + (i + 1);
                    string text = Encoding.UTF8.GetString(buffer.Take(i).ToArray());
                    foreach (var v in GetWts())
                    {
                        if (text == String.Format("TRIGSTR_{0:000}", int.Parse(v.Key)))
                        {
                            return FilterColor(v.Value.Trim());
                        }
                    }
                    return FilterColor(text.Trim());
                }
            }
            index = -1;
            return "";
        }



        /// <summary>
        /// 压缩文件
        /// </summary>
        public bool CompactArchive()
        {
            using (SFmpq MPQ = new SFmpq(w3xPath))
            {
                return MPQ.MpqCompactArchive();
            }
        }

        /// <summary>
        /// 读取war3map.w3i 
        /// </summary>
        public W3iInfo GetW3I()
        {
            byte[] buffer;
            using (Storm MPQ = new Storm(w3xPath))
            {
                buffer = MPQ.GetFile("war3map.w3i");
                File.WriteAllBytes(Application.StartupPath + @"\war3map.w3i", buffer);
            }

            int index=12;
            W3iInfo w3i = new W3iInfo
            {
                Name = BufferToString(buffer, ref index),
                Author = BufferToString(buffer, ref index),
                Description = BufferToString(buffer, ref index),
                SuggestedPlayer = BufferToString(buffer, ref index),
            };
            index += 65;
            BufferToString(buffer, ref index);
            w3i.LoadingDescription = BufferToString(buffer, ref index);
            w3i.LoadingMainTitle = BufferToString(buffer, ref index);
            w3i.LoadingSubTitle = BufferToString(buffer, ref index);
            return w3i;
        }


        /// <summary>
        /// 是否有指定文件
        /// </summary>
        /// <param name="FileName">文件名</param>
        public bool IsFile(string FileName) 
        {
            using (Storm MPQ = new Storm(w3xPath))
            {
                return MPQ.IsFile(FileName);
            }
        }

        /// <summary>
        /// 获取war3路径
        /// </summary>
        /// <returns></returns>
        private string GetWar3Path()
        {
            string War3Path;//War3安装位置
            try
            {
                RegistryKey HKCU;//HKEY_CURRENT_USER
                RegistryKey Key;//War3子健
                HKCU = Registry.CurrentUser;//本机使用 Registry.LocalMachine
                Key = HKCU.OpenSubKey(@"SOFTWARE\Blizzard Entertainment\Warcraft III\", true);
                War3Path = (string)Key.GetValue("InstallPath");
            }
            catch
            {
                System.Console.WriteLine("获取魔兽安装地址失败");
                return "";
            }


            
            return War3Path;
            
        }

        /// <summary>
        /// 取war3map.j文件 无则返回""
        /// </summary>
        private string GetJ() 
        {
            string buffer = "";
            string name = "war3map.j";
            //选择优先顺序
            using (Storm MPQ = new Storm(w3xPath))
            {
                if (!MPQ.IsFile(name))
                {
                    name = @"scripts\war3map.j";
                    if (!MPQ.IsFile(name))
                    {
                        Console.WriteLine("获取不到war3map.j路径");
                        return buffer;
                    }
                }
                buffer = MPQ.GetFileString(name);
            }
            JPath = name;
            
            File.WriteAllBytes(Application.StartupPath +@"\war3map.j", Encoding.UTF8.GetBytes(buffer));

            buffer = buffer.Replace("\r\n", "\n").Replace("\r", "\n");

            return buffer;
        }

        /// <summary>
        /// 获取war3map.wts文件,无则返回空集合;
        /// </summary>
        public Dictionary<string, string> GetWts() 
        {
            if (wtsList == null)
            {
                wtsList = new Dictionary<string, string>();
                string buffer = "";
                using (Storm MPQ = new Storm(w3xPath))
                {
                    if (!MPQ.IsFile("war3map.wts"))
                    {
                        return wtsList;
                    }
                    buffer = MPQ.GetFileString("war3map.wts");
                }
                Regex replace = new Regex(@"\r\n");
                Regex find = new Regex("STRING (?'name'\\d+)\\r\\n{\\r\\n(?'text'[^}]+)}", RegexOptions.Multiline);
                foreach (Match m in find.Matches(buffer))
                {
                    string text = m.Groups["text"].Value.TrimEnd(new char[]{'\r','\n'});
                    text = FilterColor(text);
                    text = replace.Replace(text,@"\r\n");
                    try
                    {
                        wtsList.Add(m.Groups["name"].Value, text);
                    }
                    catch
                    {
                    }
                }

            } 
            return wtsList;
        }

        /// <summary>
        /// 读取地图名
        /// </summary>
        public string GetMaspName(bool filterColor = true)
        {
            using (FileStream stream = new FileStream(w3xPath, FileMode.Open, FileAccess.Read))
            {
                var buffer = new byte[512];
                stream.Position = 0;//w3x
                stream.Read(buffer, 0, 8);
                stream.Read(buffer, 0, buffer.Length);
                var index = buffer.IndexOf(new byte[] { 0 });
                if (index != -1)
                {
                    string name = Encoding.UTF8.GetString(buffer.Take(index).ToArray());
                    return (filterColor == true) ? FilterColor(name) : name;
                }
            }
            return "";
        }
        /// <summary>
        /// 设置初始名(会去除监听)
        /// </summary>
        public bool SetMaspName(string name)
        {
            //初始化缓存块
            byte[] afterName = new byte[6];

            //写入原数据为待写入的字符大小
            using (FileStream stream = new FileStream(w3xPath, FileMode.Open, FileAccess.ReadWrite))
            {

                var buffer = new byte[200];
                stream.Position = 8;       //w3x
                stream.Read(buffer, 0, buffer.Length);
                var nameIndex = buffer.IndexOf(new byte[] { 0 });

                //到指定位置缓存为需要写入的大小
                stream.Position = nameIndex + 8;
                stream.Read(afterName, 0, afterName.Length);

                stream.Position = 8;

                buffer = new byte[nameIndex + afterName.Length];
                stream.Write(buffer, 0, buffer.Length);
            }


            using (FileStream stream = new FileStream(w3xPath, FileMode.Open, FileAccess.Write))
            {
                byte[] buffer = Encoding.UTF8.GetBytes(name);
                stream.Position = 8;//w3x
                stream.Write(buffer, 0, buffer.Length);
                stream.Write(afterName, 0, afterName.Length);
            }
            return true;
        }


        /// <summary>
        /// 安装魔兽地图
        /// </summary>
        public bool Install()
        {
            FileInfo FI = new FileInfo(w3xPath);
            string path = GetWar3Path();

            if (path == "") { return false; } 

            try
            {
                string MapPath = path + @"\Maps\Mg\";
                Console.WriteLine("地图路径：{0}", MapPath);
                Directory.CreateDirectory(MapPath);
                File.Move(w3xPath, MapPath + FI.Name);
                w3xPath = MapPath + FI.Name;
            }
            catch
            {
                return false;
            }
            try
            {

                RegistryKey HKCU;//HKEY_CURRENT_USER
                RegistryKey Key;//War3子健
                HKCU = Registry.CurrentUser;//本机使用 Registry.LocalMachine
                //浏览器路径
                Key = HKCU.OpenSubKey(@"SOFTWARE\Blizzard Entertainment\Warcraft III\Map", true);
                
                //写入开始地图路径
                Key.SetValue("lan_V1", @"Maps\Mg\" + FI.Name);
            }
            catch 
            {
            }
            return true;
        }


        /// <summary>
        /// 注入代码
        /// </summary>
        /// <param name="m">对监听的代码</param>
        /// <param name="f">附加到c字符串库</param>
        /// <param name="g">监听前执行的代码(触发器代码)</param>
        public bool Injection(string m, string f, string g, string name="Mg")
        {
            m=m.Replace("\r","");
            f=f.Replace("\r", ""); 
            g=g.Replace("\r", "");
           
            J = GetJ();
            if (J.IndexOf("function InitCustomTriggers takes nothing returns nothing") == -1)
            {
                J += @"
function InitCustomTriggers takes nothing returns nothing
endfunction";
            }


            J = J.Insert(J.IndexOf("globals\n") + "globals\n".Length, g + "\n");
            int index = J.IndexOf("function InitCustomTriggers takes nothing returns nothing");
            index = index + "function InitCustomTriggers takes nothing returns nothing".Length + "\n".Length;

            J = J.Insert(index, m + "\n");

            index = J.IndexOf("function InitCustomTriggers takes nothing returns nothing");
            J = J.Insert(index, f + "\n");
            

            bool saved;
            using (SFmpq MPQ = new SFmpq(w3xPath))
            {
                byte[] buffer = File.ReadAllBytes(Application.StartupPath + @"\war3map.j");
                saved = MPQ.AddFileBuffer(Encoding.UTF8.GetBytes(J), JPath);
            }
            J = "";
            return saved;
            
        }
        
        /// <summary>
        /// 获取地图密码 (函数名,代码)
        /// </summary>
        public PasswordInfo[] GetPassword(bool isFunctionCode=false)
        {

            Regex FindPass = new Regex(@"TriggerRegisterPlayerChatEvent\(([^,]+),([^,]+),([^,]+),(.+)\)");
            var PassMatches = FindPass.Matches(J);
            List<PasswordInfo> PassValue = new List<PasswordInfo>();
            for (int i = 0; i < PassMatches.Count; i++)
            {
                var password = PassMatches[i].Groups[3].Value.Trim();
                var functionName = PassMatches[i].Groups[1].Value.Trim();
                if (password == "" || password == @"""YDWE Version""") { continue; }

                //有引号则脱引号
                Regex FindQuotes = new Regex(@"^""(.*)""$");
                if (FindQuotes.IsMatch(password))
                {
                    password = FindQuotes.Match(password).Groups[1].Value;
                }
                //去重
                if (PassValue.FindIndex(value => value.Password == password) == -1)
                {


                    if (password == "")
                    {
                        PassValue.Add(new PasswordInfo {
                            Password = "隐藏监听代码",
                            functionNmae= functionName });
                    }
                    else
                    {
                        PassValue.Add(new PasswordInfo
                        {
                            Password = password,
                            functionNmae = functionName
                        });
                    }
                }
            }
            
            return PassValue.ToArray();
        }

        /// <summary>
        /// 获取触发器监听代码
        /// </summary>
        /// <param name="functionName">触发名</param>
        public JassCodeInfo GetPasswordFunctionCode(string functionName, bool debug = false)
        {
            string text = "";

            functionName = Escape(functionName);
            if(debug)Console.WriteLine("触发名 {0}",functionName);
            Regex FindPass = new Regex(@"call TriggerAddAction\(\s*" + functionName + @"\s*,\s*function (.+?)\)");
            functionName = FindPass.Match(J).Groups[1].Value.Trim();

            //function oreallem takes nothing returns nothing 获取函数代码
            functionName = Escape(functionName);
            if (debug) Console.WriteLine("触发函数名 {0}",functionName);
            FindPass = new Regex(@"function " + functionName + @" takes nothing returns nothing(.*?)(?=endfunction)", RegexOptions.Singleline);
            text = FindPass.Match(J).Groups[1].Value.Trim();

            //获取函数所在行数
            int line = 0;
            string[] lineText = J.Split('\n');
            for (int i = 0; i < lineText.Length; i++)
            {
                if (lineText[i].IndexOf(@"function " + functionName + " takes nothing returns nothing") != -1)
                {
                    line = i + 1;
                    break;
                }
            }


            return new JassCodeInfo {Code= text, Line= line };
        }


        /// <summary>
        /// 提取指定代码文本
        /// </summary>
        /// <param name="reg">检查代码正则(Code变量为代码
        ///指定则只返回</param>
        /// <param name="line">str为代码文本(默认返回行)否则(Code变量)</param>
        public JassCodeInfo[] GetFunction(Regex reg, bool line = true)
        {
            List<JassCodeInfo> fun = new List<JassCodeInfo>();
            string[] lineText = J.Split('\n');

            List<string> Codes = new List<string>();

            for (int i = 0; i < lineText.Length; i++)
            {
                Match match = reg.Match(lineText[i]);
                if (match.Success)
                {

                    string text;
                    if (!line)
                    {
                        text = match.Groups["code"].Value;
                    }
                    else
                    {
                        text = lineText[i].Trim();
                    }
                    if (Codes.FindIndex(value => value == text) == -1)
                    {
                        Codes.Add(text);

                        fun.Add(new JassCodeInfo
                        {
                            Line = i + 1,
                            Code = text
                        });
                    }
                }
            }
            return fun.ToArray();

        }
        /// <summary>
        /// 指定行号打开war3map.j
        /// </summary>
        public bool StartEverEdit(int line = 0)
        {
            Console.WriteLine("打开war3map.j");
            J = GetJ();
            J = "";
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
            startInfo.WorkingDirectory = Application.StartupPath + @"\everedit";
            startInfo.FileName = @"EverEdit.exe";
            string path = Application.StartupPath + @"\war3map.j";

            DateTime lastWriteTime = System.IO.File.GetLastWriteTime(path);
            startInfo.Arguments = @"-n" + line + @" -e65001 """ + path + "\"";
            try
            {
                process = System.Diagnostics.Process.Start(startInfo);
                process.WaitForExit();

                if (lastWriteTime != System.IO.File.GetLastWriteTime(path))
                {
                    Console.WriteLine("文件已修改");
                    Console.WriteLine("保存war3map.j");
                    using (SFmpq MPQ = new SFmpq(w3xPath))
                    {
                        byte[] buffer = File.ReadAllBytes(Application.StartupPath + @"\war3map.j");
                        return MPQ.AddFileBuffer(buffer, JPath);
                    }
                }
            }
            catch
            {
                Console.WriteLine("打开war3map.j失败");
                return false;
            }
            return true;
        }



        /// <summary>
        /// 滤色
        /// </summary>
        static string FilterColor(string text)
        {
            Regex color = new Regex(@"(\|c\S{8})|(\|r)", RegexOptions.IgnoreCase);
            text = color.Replace(text, "");
            return text;
        }

        /// <summary>
        /// 让正则表达式里的特殊字符失效
        /// </summary>
        /// <param name="text"></param>
        static string Escape(string text)
        {
            Regex reg = new Regex(@"([\\\[\]().*+?^$|{}])");
            return reg.Replace(text,@"\$1");
        }

    }
}
