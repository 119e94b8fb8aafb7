using System;
using System.Text;

namespace War3
{
    class Storm : System.IDisposable
    {

        [System.Runtime.InteropServices.DllImport("Storm.dll", EntryPoint = "#262")]
        private static extern bool SFileDestroy();

        [System.Runtime.InteropServices.DllImport("Storm.dll", EntryPoint = "#266")]
        private static extern bool SFileOpenArchive(string lpFileName, int dwPriority, int dwFlags, out int hMPQ);

        [System.Runtime.InteropServices.DllImport("Storm.dll", EntryPoint = "#252")]
        private static extern bool SFileCloseArchive(int hMPQ);

        [System.Runtime.InteropServices.DllImport("Storm.dll", EntryPoint = "#268")]
        private static extern bool SFileOpenFileEx(int hMPQ, string lpFileName, int dwSearchScope, out int hFile);

        [System.Runtime.InteropServices.DllImport("Storm.dll", EntryPoint = "#265")]
        private static extern int SFileGetFileSize(int hFile, int lpFileSizeHigh);

        [System.Runtime.InteropServices.DllImport("Storm.dll", EntryPoint = "#269")]
        private static extern bool SFileReadFile(int hFile, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)]byte[] lpBuffer, int nNumberOfBytesToRead, out int lpNumberOfBytesRead, int lpOverlapped);

        [System.Runtime.InteropServices.DllImport("Storm.dll", EntryPoint = "#253")]
        private static extern bool SFileCloseFile(int hFile);

        [System.Runtime.InteropServices.DllImport("Storm.dll", EntryPoint = "#289")]
        private static extern bool SFileFileExistsEx(int hMPQ, string lpszFileName, int grfSearchScope);

        protected int mpqHandle = 0;


        public Storm(string FileName)
        {
            SFileDestroy();
            SFileOpenArchive(FileName, 0, 0, out mpqHandle);
        }
        public void Dispose()
        {
            if (mpqHandle > 0)
            {
                SFileCloseArchive(mpqHandle);
                mpqHandle = 0;
            }

        }
        public byte[] GetFile(string FileName)
        {
            byte[] buffer = new byte[0];
            int hFile;
            if (SFileOpenFileEx(mpqHandle, FileName, 0, out hFile))
            {
                int read = 0;
                int size = SFileGetFileSize(hFile,0);
                buffer=new byte[size];
                SFileReadFile(hFile, buffer,size, out read, 0);
                SFileCloseFile(hFile);
            }
            return buffer;
        }

        /// <summary>
        /// http://zh.wikipedia.org/wiki/MPQ#.E5.8F.96.E5.87.BA.E6.96.87.E4.BB.B6
        /// </summary>
        public string GetFileString(string FileName)
        {
            byte[] buffer = GetFile(FileName);
            if (buffer == null) { return ""; }
            return Encoding.UTF8.GetString(buffer);
        }

        public bool IsFile(string FileName)
        {
            return SFileFileExistsEx(mpqHandle, FileName, 0);
        }
    }
}
