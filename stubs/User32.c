/* Stand-in for the Windows User32.dll where there is none: SendMessageTimeout only prints its
   arguments on stderr and returns non-zero, which is success. Built as libUser32.so. */
#include <stdio.h>

int SendMessageTimeout(void *hWnd, unsigned int uMsg, unsigned int wParam, const char *lParam,
                       unsigned int fuFlags, unsigned int uTimeout, void *lpdwResult)
{
    fprintf(stderr, "User32 SendMessageTimeout hWnd=%#lx msg=%#x lParam=\"%s\" flags=%#x timeout=%u\n",
            (unsigned long)hWnd, uMsg, lParam ? lParam : "", fuFlags, uTimeout);
    return 1;
}
