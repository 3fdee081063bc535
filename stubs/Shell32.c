/* Stand-in for the Windows Shell32.dll where there is none: SHChangeNotify only prints the event
   id and flags on stderr. Built as libShell32.so. */
#include <stdio.h>

int SHChangeNotify(int eventId, int flags, void *item1, void *item2)
{
    fprintf(stderr, "Shell32 SHChangeNotify event=%#x flags=%#x\n", eventId, flags);
    return 0;
}
