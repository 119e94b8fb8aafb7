/*
 * Storm.dll 的替身：Storm.dll 是 Windows 的 DLL，这里无法获得。
 * 只有 Storm.cs 按序号调用的读档函数，交给 StormLib (libstorm) 完成；编译为 libStorm.so，
 * War3.dll.config 把序号入口映射到这里的 Storm_ 导出名（StormLib 自己已占用 SFile 名）。
 */
#include "Handles.h"

static HANDLE archives[MAX_HANDLES + 1];
static HANDLE files[MAX_HANDLES + 1];

int Storm_SFileCloseFile(int file);
int Storm_SFileCloseArchive(int mpq);

/* #262：关闭仍打开的文件与档案 */
int Storm_SFileDestroy(void)
{
    for (int i = 1; i <= MAX_HANDLES; i++)
    {
        Storm_SFileCloseFile(i);
    }
    for (int i = 1; i <= MAX_HANDLES; i++)
    {
        Storm_SFileCloseArchive(i);
    }
    return 1;
}

/* #266：只读打开档案 */
int Storm_SFileOpenArchive(const char *fileName, DWORD priority, DWORD flags, int *mpq)
{
    HANDLE handle = NULL;
    char *path = UnixPath(fileName);
    *mpq = 0;
    if (SFileOpenArchive(path, priority, MPQ_OPEN_READ_ONLY, &handle))
    {
        *mpq = PutHandle(archives, handle);
    }
    free(path);
    return *mpq > 0;
}

/* #252 */
int Storm_SFileCloseArchive(int mpq)
{
    HANDLE handle = TakeHandle(archives, mpq);
    return handle != NULL && SFileCloseArchive(handle);
}

/* #268 */
int Storm_SFileOpenFileEx(int mpq, const char *fileName, DWORD searchScope, int *file)
{
    HANDLE archive = GetHandle(archives, mpq);
    HANDLE handle = NULL;
    *file = 0;
    if (archive != NULL && SFileOpenFileEx(archive, fileName, searchScope, &handle))
    {
        *file = PutHandle(files, handle);
    }
    return *file > 0;
}

/* #265：高位指针为 0 */
DWORD Storm_SFileGetFileSize(int file, int fileSizeHigh)
{
    return SFileGetFileSize(GetHandle(files, file), NULL);
}

/* #269 */
int Storm_SFileReadFile(int file, void *buffer, DWORD toRead, DWORD *read, int overlapped)
{
    return SFileReadFile(GetHandle(files, file), buffer, toRead, read, NULL);
}

/* #253 */
int Storm_SFileCloseFile(int file)
{
    HANDLE handle = TakeHandle(files, file);
    return handle != NULL && SFileCloseFile(handle);
}

/* #289：即 StormLib 的 SFileHasFile */
int Storm_SFileFileExistsEx(int mpq, const char *fileName, DWORD searchScope)
{
    HANDLE handle = GetHandle(archives, mpq);
    return handle != NULL && SFileHasFile(handle, fileName);
}
