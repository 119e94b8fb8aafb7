/*
 * SFmpq.dll 的替身：SFmpq.dll 是 Windows 的 DLL，这里无法获得。
 * 只有 SFmpq.cs 调用的写档函数，交给 StormLib (libstorm) 完成；编译为 libSFmpq.so。
 */
#include <unistd.h>
#include "Handles.h"

#define MOAU_MAINTAIN_LISTFILE 0x01
#define MOAU_OPEN_ALWAYS 0x20
#define MAFA_REPLACE_EXISTING 0x01

static HANDLE archives[MAX_HANDLES + 1];

/* 失败时返回 -1；MOAU_OPEN_ALWAYS 时文件不存在则新建档案 */
int MpqOpenArchiveForUpdate(const char *fileName, DWORD flags, DWORD maximumFilesInArchive)
{
    HANDLE handle = NULL;
    char *path = UnixPath(fileName);
    int opened = (flags & MOAU_OPEN_ALWAYS) && access(path, F_OK) != 0
        ? SFileCreateArchive(path, (flags & MOAU_MAINTAIN_LISTFILE) ? MPQ_CREATE_LISTFILE : 0,
            maximumFilesInArchive ? maximumFilesInArchive : HASH_TABLE_SIZE_DEFAULT, &handle)
        : SFileOpenArchive(path, 0, 0, &handle);
    free(path);
    int mpq = opened ? PutHandle(archives, handle) : 0;
    return mpq > 0 ? mpq : -1;
}

/* 关闭档案，即写入 */
int MpqCloseUpdatedArchive(int mpq, int unused)
{
    HANDLE handle = TakeHandle(archives, mpq);
    return handle != NULL && SFileCloseArchive(handle);
}

/* flags 197121 = 替换 0x1 + 压缩 0x200 + 加密 0x10000 + 修正密钥 0x20000；压缩方式 2 = zlib，StormLib 没有压缩级别 */
int MpqAddFileFromBufferEx(int mpq, const void *buffer, DWORD length, const char *archivedName, DWORD flags, DWORD compressionType, DWORD compressLevel)
{
    HANDLE handle = GetHandle(archives, mpq);
    HANDLE file = NULL;
    DWORD fileFlags = (flags & ~MAFA_REPLACE_EXISTING) | ((flags & MAFA_REPLACE_EXISTING) ? MPQ_FILE_REPLACEEXISTING : 0);
    if (handle == NULL || !SFileCreateFile(handle, archivedName, 0, length, 0, fileFlags, &file))
    {
        return 0;
    }
    int written = length == 0 || SFileWriteFile(file, buffer, length, compressionType);
    return SFileFinishFile(file) && written;
}

int MpqCompactArchive(int mpq)
{
    HANDLE handle = GetHandle(archives, mpq);
    return handle != NULL && SFileCompactArchive(handle, NULL, false);
}
