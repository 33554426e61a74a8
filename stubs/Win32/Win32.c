/* Stand-in for the Windows calls of ViewersChecker: kernel32's OpenProcess and CloseHandle and psapi's
   GetModuleFileNameEx. A process handle is the process id itself, and a process's module file name is the
   target of /proc/<pid>/exe. HelperClasses.dll.config maps kernel32.dll and psapi.dll to this library under Mono. */
#include <stdint.h>
#include <stdio.h>
#include <unistd.h>

void *OpenProcess(unsigned int desiredAccess, int inheritHandle, unsigned int processId)
{
    return (void *)(uintptr_t)processId;
}

int CloseHandle(void *handle)
{
    return 1;
}

unsigned int GetModuleFileNameEx(void *process, void *module, char *fileName, int size)
{
    char link[64];
    ssize_t length;

    if (size <= 0)
    {
        return 0;
    }
    snprintf(link, sizeof link, "/proc/%u/exe", (unsigned int)(uintptr_t)process);
    length = readlink(link, fileName, (size_t)size - 1);
    if (length < 0)
    {
        length = 0;
    }
    fileName[length] = '\0';
    return (unsigned int)length;
}
