/*
 * Storm.dll 与 SFmpq.dll 替身共用的部分：C# 端的句柄是 int，
 * 这里把 StormLib 的 HANDLE 存进表里，交出从 1 起的编号；档案路径按 Windows DLL 的方式接受 \ 分隔。
 */
#include <StormLib.h>
#include <stdlib.h>
#include <string.h>

#define MAX_HANDLES 256

static int PutHandle(HANDLE *table, HANDLE handle)
{
    for (int i = 1; i <= MAX_HANDLES; i++)
    {
        if (table[i] == NULL)
        {
            table[i] = handle;
            return i;
        }
    }
    return 0;
}

static HANDLE GetHandle(HANDLE *table, int index)
{
    return (index > 0 && index <= MAX_HANDLES) ? table[index] : NULL;
}

/* 取出句柄并腾出它的位置 */
static HANDLE TakeHandle(HANDLE *table, int index)
{
    HANDLE handle = GetHandle(table, index);
    if (handle != NULL)
    {
        table[index] = NULL;
    }
    return handle;
}

/* 把 Windows 路径里的 \ 换成 /，用完须 free */
static char *UnixPath(const char *path)
{
    char *copy = strdup(path);
    for (char *c = copy; *c; c++)
    {
        if (*c == '\\')
        {
            *c = '/';
        }
    }
    return copy;
}
