using System.Security.Principal;

namespace War3
{
    public static class Tool
    {
        /// <summary>
        /// 检查是否是UAC权限模式运行
        /// </summary>
        /// <returns></returns>
        public static bool IsUAC() {
            WindowsPrincipal wp = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return wp.IsInRole(WindowsBuiltInRole.Administrator);
        }


        public static bool GetUAC(string Arguments) {
            System.Diagnostics.ProcessStartInfo processStartInfo = new System.Diagnostics.ProcessStartInfo();
            processStartInfo.WorkingDirectory = System.Windows.Forms.Application.StartupPath;
            processStartInfo.Verb = "runas";
            processStartInfo.FileName = System.Windows.Forms.Application.ExecutablePath;
            processStartInfo.Arguments = Arguments;
            try
            {
                System.Diagnostics.Process.Start(processStartInfo);
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// w3x文件扩展名
        /// </summary>
        /// <param name="Name">主文件名(任意)</param>
        /// <param name="FileName">文件扩展名(.w3x,.w3m)</param>
        /// <param name="Description">文件描述</param>
        public static void Association(string Name = "War3-Mg", string FileName = ".w3x", string Description = "魔兽地图助手") {
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(Name);
            key.SetValue("", Description);
            key = key.CreateSubKey("shell");
            key = key.CreateSubKey("open");
            key = key.CreateSubKey("command");
            key.SetValue("", "\"" + System.Windows.Forms.Application.ExecutablePath + "\" \"%1\"");
            key = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(FileName);
            key.SetValue("", Name);
            System.Windows.Forms.MessageBox.Show("关联成功", "操作结果");

        }
        public static void UnAssociation(string Name = "War3-Mg", string FileName = ".w3x") {
            Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree(Name, false);
            Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree(FileName, false);
            System.Windows.Forms.MessageBox.Show("取消关联成功", "操作结果");
        }
    }
}
