using System;

namespace War3
{
    class SFmpq:IDisposable
    {

        [System.Runtime.InteropServices.DllImport("SFmpq.dll", EntryPoint = "MpqOpenArchiveForUpdate")]
        static extern int MpqOpenArchiveForUpdate(string FileName, int dwFlags, int dwMaximumFilesInArchive);

        [System.Runtime.InteropServices.DllImport("SFmpq.dll", EntryPoint = "MpqCloseUpdatedArchive")]
        static extern int MpqCloseUpdatedArchive(int hMPQ, int dwReserved);


        [System.Runtime.InteropServices.DllImport("SFmpq.dll", EntryPoint = "MpqAddFileToArchiveEx")]
        static extern int MpqAddFileToArchiveEx(int hMPQ, string 替换的文件, string 被替换的文件, int dwFlags, int dwCompressionType, int dwCompressLevel);

        [System.Runtime.InteropServices.DllImport("SFmpq.dll", EntryPoint = "MpqAddFileFromBufferEx")]
        static extern bool MpqAddFileFromBufferEx(int hMPQ, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)]byte[] buffer, int dwLength, string 被替换的文件, int dwFlags, int dwCompressionType, int dwCompressLevel);
        
        [System.Runtime.InteropServices.DllImport("SFmpq.dll", EntryPoint = "MpqCompactArchive")]
        static extern bool MpqCompactArchive(int hMPQ);


        [System.Runtime.InteropServices.DllImport("SFmpq.dll", EntryPoint = "#29")]
        static extern int MpqDeleteFileWithLocale(int hMPQ, string Path, int nLocale);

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
