using System;

namespace War3
{
    class SFmpq:IDisposable
    {

        [System.Runtime.InteropServices.DllImport("SFmpq.dll", EntryPoint = "MpqOpenArchiveForUpdate")]
        static extern int MpqOpenArchiveForUpdate(string FileName, int dwFlags, int dwMaximumFilesInArchive);

        [System.Runtime.InteropServices.DllImport("SFmpq.dll", EntryPoint = "MpqCloseUpdatedArchive")]
        static extern int MpqCloseUpdatedArchive(int hWnd, int Null);


        [System.Runtime.InteropServices.DllImport("SFmpq.dll", EntryPoint = "MpqAddFileToArchiveEx")]
        static extern int MpqAddFileToArchiveEx(int hWnd, string 替换的文件, string 被替换的文件, int Code197121, int Code2, int Code9);

        [System.Runtime.InteropServices.DllImport("SFmpq.dll", EntryPoint = "MpqAddFileFromBufferEx")]
        static extern bool MpqAddFileFromBufferEx(int hWnd, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)]byte[] buffer, int dwLength, string 被替换的文件, int Code197121, int Code2, int Code9);
        
        [System.Runtime.InteropServices.DllImport("SFmpq.dll", EntryPoint = "MpqCompactArchive")]
        static extern bool MpqCompactArchive(int hWnd);


        [System.Runtime.InteropServices.DllImport("SFmpq.dll", EntryPoint = "#29")]
        static extern int MpqDeleteFileWithLocale(int hWnd, string Path, int Null);

        protected int mpqHandle = 0;



        public SFmpq(string FileName)
        {
            mpqHandle = MpqOpenArchiveForUpdate(FileName, 33, 0);
        }
        public void Dispose() 
        {
            if (mpqHandle > 0)
            {
                MpqCloseUpdatedArchive(mpqHandle, 0);
                mpqHandle = 0;
            }
        }
        public bool MpqCompactArchive()
        {
            return MpqCompactArchive(mpqHandle);
        }
        public bool AddFileBuffer(byte[] buffer, string fileName)
        {
            return MpqAddFileFromBufferEx(mpqHandle, buffer, buffer.Length, fileName, 197121, 2, 9);
        }
    }
}
