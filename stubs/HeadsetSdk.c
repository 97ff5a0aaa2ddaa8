/* Stand-in for the headset SDK runtime (HeadsetSdk.dll), which ships for Windows only and needs
   a headset. It starts, hands out a session manager that keeps the sinks it is given, and lets a
   caller play the headset through PlayHeadsetEvent. */
#include <string.h>

enum { SM_RESULT_SUCCESS = 0, SM_RESULT_FAIL = 1 };

typedef struct SessionManager SessionManager;
struct SessionManager
{
    int (*registerSinks)(SessionManager *sessionManager, void *deviceEvents, void *deviceListener,
                         void *callEvents, void *sessionEvents);
};

static int started;
/* The registered sinks, each a table of entries: 0 device events, 1 device listener,
   2 call events, 3 session manager events. */
static void *sinks[4];
static const int entryCount[4] = { 6, 5, 2, 2 };

static int registerSinks(SessionManager *sessionManager, void *deviceEvents, void *deviceListener,
                         void *callEvents, void *sessionEvents)
{
    sinks[0] = deviceEvents;
    sinks[1] = deviceListener;
    sinks[2] = callEvents;
    sinks[3] = sessionEvents;
    return SM_RESULT_SUCCESS;
}

static SessionManager sessionManager = { registerSinks };

int InitSpokesRuntime(void)
{
    started = 1;
    return 1;
}

int getSessionManager(SessionManager **out)
{
    *out = started ? &sessionManager : NULL;
    return started ? SM_RESULT_SUCCESS : SM_RESULT_FAIL;
}

/* Plays one headset event: fills an argument block (state as the int at offset 0, mute as the
   byte at offset 8) and calls entry `entry` of registered sink `sink` with it. Returns what a call
   or session manager entry answers, 0 after a device entry, and -1 when there is no such entry. */
int PlayHeadsetEvent(int sink, int entry, int state, unsigned char mute)
{
    unsigned char args[16] = { 0 };
    if (sink < 0 || sink > 3 || !sinks[sink] || entry < 0 || entry >= entryCount[sink])
        return -1;
    memcpy(args, &state, sizeof state);
    args[8] = mute;
    void *function = ((void **)sinks[sink])[entry];
    if (sink < 2)
    {
        ((void (*)(void *, void *))function)(sinks[sink], args);
        return 0;
    }
    return ((unsigned char (*)(void *, void *))function)(sinks[sink], args);
}
