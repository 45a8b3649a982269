/* Stand-in for kernel32.dll's event functions (Win32 events do not exist here): auto-reset or
 * manual-reset events on pthreads. Mono is pointed at it by the dllmap in Communication.dll.config.
 * SetEvent is what the SkanItUSB stand-in signals. */
#include <errno.h>
#include <pthread.h>
#include <stdlib.h>
#include <time.h>

#define WAIT_OBJECT_0 0
#define WAIT_TIMEOUT 0x102

typedef struct {
    pthread_mutex_t lock;
    pthread_cond_t cond;
    int manual_reset;
    int signalled;
} event_t;

void *CreateEvent(void *attributes, int manual_reset, int initial_state, const char *name)
{
    event_t *e = calloc(1, sizeof(event_t));
    pthread_mutex_init(&e->lock, NULL);
    pthread_cond_init(&e->cond, NULL);
    e->manual_reset = manual_reset;
    e->signalled = initial_state;
    return e;
}

int SetEvent(void *handle)
{
    event_t *e = handle;
    pthread_mutex_lock(&e->lock);
    e->signalled = 1;
    pthread_cond_broadcast(&e->cond);
    pthread_mutex_unlock(&e->lock);
    return 1;
}

int WaitForSingleObject(void *handle, int milliseconds)
{
    event_t *e = handle;
    struct timespec until;
    int result = WAIT_TIMEOUT;
    clock_gettime(CLOCK_REALTIME, &until);
    until.tv_sec += milliseconds / 1000;
    until.tv_nsec += (long)(milliseconds % 1000) * 1000000;
    if (until.tv_nsec >= 1000000000) {
        until.tv_sec++;
        until.tv_nsec -= 1000000000;
    }
    pthread_mutex_lock(&e->lock);
    while (!e->signalled && pthread_cond_timedwait(&e->cond, &e->lock, &until) != ETIMEDOUT)
        ;
    if (e->signalled) {
        result = WAIT_OBJECT_0;
        if (!e->manual_reset)
            e->signalled = 0;
    }
    pthread_mutex_unlock(&e->lock);
    return result;
}

void *CloseHandle(void *handle)
{
    event_t *e = handle;
    pthread_cond_destroy(&e->cond);
    pthread_mutex_destroy(&e->lock);
    free(e);
    return (void *)1;
}
