/* Stand-in for Windows' kernel32 Beep (the PC speaker), for running NoteAlarm2000 under Mono on
 * Linux, where kernel32.dll has no Beep. Preloaded with LD_PRELOAD, it is found by the DllImport.
 * Each call writes "Beep FREQ DURATION" to standard error, or appends it to the file that BEEP_LOG
 * names, then blocks for DURATION milliseconds as the real call does while its tone sounds. */
#include <stdio.h>
#include <stdlib.h>
#include <time.h>

int Beep(unsigned int freq, unsigned int duration)
{
    const char *path = getenv("BEEP_LOG");
    FILE *log = path ? fopen(path, "a") : stderr;
    if (log)
    {
        fprintf(log, "Beep %u %u\n", freq, duration);
        if (log != stderr) fclose(log); else fflush(log);
    }
    struct timespec wait = { duration / 1000, (long)(duration % 1000) * 1000000L };
    nanosleep(&wait, NULL);
    return 1;
}
