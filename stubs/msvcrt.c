/* Stand-in for the Windows C runtime msvcrt.dll. It links this machine's C library, which serves
   malloc, free and abort; _cexit is the C runtime's shutdown without leaving the process. */
#include <stdio.h>

void _cexit(void)
{
    fflush(NULL);
}
