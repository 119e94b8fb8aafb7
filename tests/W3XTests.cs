/*
 * Tests each feature of W3X and Tool against sample.w3x and bare.w3x, which sit beside the test
 * binary. Each test that opens a map gets its own copy, so renaming, injection, compacting,
 * editing or installing never touches the shared sample. Every change is checked by opening a new
 * W3X on the same path, so it must have been saved into the archive, not just held in memory. Some
 * tests also change the current user's registry, file associations, PATH and EDITOR.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace War3.Tests
{
    /// <summary>
    /// 每个功能一个测试，经由 W3X 与 Tool 调用，改动用新的 W3X 从地图读回
    /// </summary>
    public class W3XTests
    {
        /// <summary>
        /// Registry path under the current user where InstallMovesMapAndSetsLanMap writes the
        /// install folder and reads back the Map subkey.
        /// </summary>
        const string War3Key = @"SOFTWARE\Blizzard Entertainment\Warcraft III";

        /// <summary>
        /// 把测试地图复制到临时文件夹
        /// </summary>
        static string Copy(string name = "sample.w3x")
        {
            // A fresh GUID-named folder per call keeps tests from sharing or overwriting one
            // another's map files.
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "maps", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), path);
            return path;
        }

        [Fact]
        public void OpenReadsNameAndW3i()
        {
            W3X w3x = new W3X(Copy());
            Assert.Equal("示例地图", w3x.GetMaspName());
            // The default call returns the name without the colour codes; passing false keeps the
            // raw header text.
            Assert.Equal("|cff00ff00示例地图|r", w3x.GetMaspName(false));
            W3iInfo info = w3x.GetW3I();
            // The seven fields are compared as two arrays, so one failure shows every value.
            Assert.Equal(new[] { "示例地图", "Mg", "一张用来试用的小地图", "1-2", "请输入 -god", "示例标题", "示例副标题" },
                new[] { info.Name, info.Author, info.Description, info.SuggestedPlayer, info.LoadingDescription, info.LoadingMainTitle, info.LoadingSubTitle });
            int index = 2;
            // The bytes from index 2 up to the zero byte at 13 resolve to the map name, and index
            // ends at 14, just past the terminator.
            Assert.Equal("示例地图", w3x.BufferToString(new byte[] { 1, 2, 84, 82, 73, 71, 83, 84, 82, 95, 48, 48, 49, 0, 65 }, ref index));
            Assert.Equal(14, index);
            // Index 14 lies beyond this one-byte buffer, so the call gives an empty string and
            // sets index to -1.
            Assert.Equal("", w3x.BufferToString(new byte[] { 65 }, ref index));
            Assert.Equal(-1, index);
        }

        [Fact]
        public void SetMaspNameRewritesHeader()
        {
            string path = Copy();
            Assert.True(new W3X(path).SetMaspName("新名"));
            W3X w3x = new W3X(path);
            Assert.Equal("新名", w3x.GetMaspName());
            // Renaming must leave the other w3i fields as they were.
            Assert.Equal("示例标题", w3x.GetW3I().LoadingMainTitle);
        }

        [Fact]
        public void GetWtsReadsStrings()
        {
            var wts = new W3X(Copy()).GetWts();
            Assert.Equal(6, wts.Count);
            Assert.Equal("示例地图", wts["1"]);
            Assert.Equal("-secret", wts["5"]);
        }

        [Fact]
        public void IsFileTellsWhetherMapHoldsFile()
        {
            W3X w3x = new W3X(Copy());
            Assert.True(w3x.IsFile("war3map.j"));
            Assert.False(w3x.IsFile("war3map.doo"));
        }

        [Fact]
        public void GetPasswordListsChatEvents()
        {
            PasswordInfo[] passwords = new W3X(Copy()).GetPassword();
            // Select keeps order, so these asserts check the order of the passwords as well as
            // their text and trigger variables.
            Assert.Equal(new[] { "-god", "-secret", "隐藏监听代码" }, passwords.Select(p => p.Password));
            Assert.Equal(new[] { "gg_trg_God", "gg_trg_Secret", "gg_trg_Hidden" }, passwords.Select(p => p.functionNmae));
        }

        [Fact]
        public void GetPasswordFunctionCodeFindsActionAndLine()
        {
            JassCodeInfo code = new W3X(Copy()).GetPasswordFunctionCode("gg_trg_Secret");
            Assert.Equal(12, code.Line);
            Assert.Equal("call SetPlayerState(GetTriggerPlayer(), PLAYER_STATE_RESOURCE_LUMBER, 99999)", code.Code);
        }

        [Fact]
        public void GetFunctionFindsLinesOrCodeGroup()
        {
            W3X w3x = new W3X(Copy());
            JassCodeInfo[] lines = w3x.GetFunction(new Regex(@"call TriggerAddAction\(gg_trg_God"));
            Assert.Equal(23, lines.Single().Line);
            Assert.Equal("call TriggerAddAction(gg_trg_God, function Trig_God_Actions)", lines[0].Code);
            // With false, only the named group code is returned for each match, not the whole
            // line, while Line still gives where it was found.
            JassCodeInfo[] codes = w3x.GetFunction(new Regex(@"call (?<code>\w+)\(Get"), false);
            Assert.Equal(new[] { "SetPlayerState", "DisplayTextToPlayer" }, codes.Select(c => c.Code));
            Assert.Equal(new[] { 9, 17 }, codes.Select(c => c.Line));
        }

        [Fact]
        public void InjectionSavesCodeIntoMapAndCompactShrinksIt()
        {
            string path = Copy();
            Assert.True(new W3X(path).Injection("call InitTrig_Mg()", "function InitTrig_Mg takes nothing returns nothing\r\nendfunction", "trigger gg_trg_Mg = null"));
            W3X w3x = new W3X(path);
            Assert.Equal(3, w3x.GetFunction(new Regex("^trigger gg_trg_Mg = null$")).Single().Line);
            Assert.Equal(39, w3x.GetFunction(new Regex("^function InitTrig_Mg takes")).Single().Line);
            Assert.Equal(42, w3x.GetFunction(new Regex("^call InitTrig_Mg\\(\\)$")).Single().Line);
            Assert.Equal(9, w3x.GetPasswordFunctionCode("gg_trg_God").Line);

            // The size is taken after injection, so the next assert shows that compacting shrinks
            // the saved map, and the reopened map must still read.
            long size = new FileInfo(path).Length;
            Assert.True(w3x.CompactArchive());
            Assert.True(new FileInfo(path).Length < size);
            w3x = new W3X(path);
            Assert.Equal("示例地图", w3x.GetMaspName());
            Assert.Equal(3, w3x.GetPassword().Length);
        }

        [Fact]
        public void StartEverEditSavesOnlyChangedFile()
        {
            string path = Copy();
            // The editor stub is not yet on PATH here, and StartEverEdit must report false.
            Assert.False(new W3X(path).StartEverEdit(1));
            string editor = Path.Combine(Path.GetDirectoryName(path), "edit.sh");
            // The stub runs this script with "+line" and the file path, so sed strips the plus and
            // prefixes that line with the marker.
            File.WriteAllText(editor, "#!/bin/sh\nsed -i \"${1#+}s|^|// 已编辑 |\" \"$2\"\n");
            // Putting the everedit folder first on PATH lets W3X start the stub in place of the
            // Windows editor.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "everedit") + ":" + Environment.GetEnvironmentVariable("PATH"));
            // The stub builds sh -c 'sh edit.sh "$@"' sh +N "path", so the script sees $1 as +N
            // and $2 as the path.
            Environment.SetEnvironmentVariable("EDITOR", "sh " + editor);
            W3X w3x = new W3X(path);
            Assert.True(w3x.StartEverEdit(w3x.GetPasswordFunctionCode("gg_trg_God").Line));
            Assert.Equal(8, new W3X(path).GetFunction(new Regex("^// 已编辑 function Trig_God_Actions")).Single().Line);

            byte[] before = File.ReadAllBytes(path);
            // true exits without touching the file, so the byte comparison shows an unchanged file
            // is not written back.
            Environment.SetEnvironmentVariable("EDITOR", "true");
            new W3X(path).StartEverEdit(3);
            Assert.Equal(before, File.ReadAllBytes(path));
        }

        [Fact]
        public void InstallMovesMapAndSetsLanMap()
        {
            string path = Copy();
            // Copy is used only for a new empty-looking folder, which stands as the Warcraft III
            // install path.
            string war3 = Path.GetDirectoryName(Copy());
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(War3Key))
            {
                key.SetValue("InstallPath", war3);
                key.CreateSubKey("Map").Close();
            }
            W3X w3x = new W3X(path);
            Assert.True(w3x.Install());
            Assert.False(File.Exists(path));
            Assert.True(File.Exists(Path.Combine(war3, "Maps", "Mg", "sample.w3x")));
            Assert.Equal(@"Maps\Mg\sample.w3x", Registry.CurrentUser.OpenSubKey(War3Key + @"\Map").GetValue("lan_V1"));
            // The same W3X object must still read the map after it has been moved.
            Assert.True(w3x.IsFile("war3map.j"));

            // With the key gone, Install must fail and leave the map where it was.
            Registry.CurrentUser.DeleteSubKeyTree(War3Key);
            path = Copy();
            Assert.False(new W3X(path).Install());
            Assert.True(File.Exists(path));
        }

        [Fact]
        public void MapWithoutScriptOrStrings()
        {
            // A map with no script and no strings: every lookup must return empty rather than
            // throw.
            W3X w3x = new W3X(Copy("bare.w3x"));
            Assert.Equal("无脚本地图", w3x.GetMaspName());
            Assert.Equal("无字符串地图", w3x.GetW3I().Name);
            Assert.Empty(w3x.GetWts());
            Assert.False(w3x.IsFile("war3map.j"));
            Assert.Empty(w3x.GetPassword());
            Assert.Empty(w3x.GetFunction(new Regex("function")));
        }

        [Fact]
        public void UacRunsAsAdministratorAndRestarts()
        {
            Assert.True(Tool.IsUAC());
            Assert.True(Tool.GetUAC("-version"));
        }

        [Fact]
        public void AssociationRegistersAndRemovesW3x()
        {
            // A WinForms timer fires only while a message loop runs, so it can close forms left
            // open during Association; ToArray copies the list so forms can close while it is
            // walked.
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    form.Close();
                }
            };
            timer.Start();
            Tool.Association();
            // .w3x must point to the War3-Mg class, whose open command runs this executable with
            // the quoted file path.
            Assert.Equal("War3-Mg", Registry.ClassesRoot.OpenSubKey(".w3x").GetValue(""));
            Assert.Equal("\"" + Application.ExecutablePath + "\" \"%1\"", Registry.ClassesRoot.OpenSubKey(@"War3-Mg\shell\open\command").GetValue(""));
            Tool.UnAssociation();
            // The second call runs on keys already removed and must not throw.
            Tool.UnAssociation();
            timer.Stop();
            Assert.Null(Registry.ClassesRoot.OpenSubKey(".w3x"));
            Assert.Null(Registry.ClassesRoot.OpenSubKey("War3-Mg"));
        }
    }
}
