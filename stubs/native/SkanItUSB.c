/* Stand-in for SkanItUSB.dll, the instrument maker's USB driver: one simulated instrument that
 * answers each command written to it with the reply line "ACK <command>", handed back by
 * SkanItUSBRead one NUL-terminated line a call (an empty buffer when none is left). The event
 * attached for SKANITUSB_RECEIVE is signalled through the kernel32 stand-in when a reply is ready. */
#include <pthread.h>
#include <string.h>

#define SKANITUSB_RECEIVE 1
#define MAX_REPLIES 256
#define REPLY_SIZE 1024

int SetEvent(void *handle);

typedef struct {
    pthread_mutex_t lock;
    char replies[MAX_REPLIES][REPLY_SIZE];
    int first, count;
    void *receive_event;
} instrument_t;

/* The one instrument: opening and closing empty it, and it is never freed, so a call that comes
 * late, with a handle already closed, finds a closed instrument. */
static instrument_t instrument = { PTHREAD_MUTEX_INITIALIZER };

static void empty(void)
{
    pthread_mutex_lock(&instrument.lock);
    instrument.first = instrument.count = 0;
    instrument.receive_event = NULL;
    pthread_mutex_unlock(&instrument.lock);
}

void *SkanItUSBOpen(short vendor_id, short product_id, const char *serial_number)
{
    empty();
    return &instrument;
}

void SkanItUSBClose(void *handle)
{
    empty();
}

unsigned int SkanItUSBWrite(void *handle, const char *command)
{
    instrument_t *usb = handle;
    size_t length = strcspn(command, "\r\n");
    pthread_mutex_lock(&usb->lock);
    if (usb->count == MAX_REPLIES) {
        pthread_mutex_unlock(&usb->lock);
        return 0;
    }
    char *reply = usb->replies[(usb->first + usb->count++) % MAX_REPLIES];
    if (length > REPLY_SIZE - 5)
        length = REPLY_SIZE - 5;
    memcpy(reply, "ACK ", 4);
    memcpy(reply + 4, command, length);
    reply[4 + length] = '\0';
    if (usb->receive_event)
        SetEvent(usb->receive_event);
    pthread_mutex_unlock(&usb->lock);
    return 1;
}

unsigned int SkanItUSBRead(void *handle, unsigned char *buffer, short size)
{
    instrument_t *usb = handle;
    pthread_mutex_lock(&usb->lock);
    buffer[0] = '\0';
    if (usb->count > 0) {
        strncpy((char *)buffer, usb->replies[usb->first], size - 1);
        buffer[size - 1] = '\0';
        usb->first = (usb->first + 1) % MAX_REPLIES;
        usb->count--;
    }
    pthread_mutex_unlock(&usb->lock);
    return 1;
}

void SkanItUSBAbort(void *handle)
{
    instrument_t *usb = handle;
    if (!usb)
        return;
    pthread_mutex_lock(&usb->lock);
    usb->count = 0;
    pthread_mutex_unlock(&usb->lock);
}

void SkanItUSBAttachEvent(void *handle, short usb_event, void *event)
{
    instrument_t *usb = handle;
    if (!usb)
        return;
    pthread_mutex_lock(&usb->lock);
    if (usb_event == SKANITUSB_RECEIVE) {
        usb->receive_event = event;
        if (usb->count > 0)
            SetEvent(event);
    }
    pthread_mutex_unlock(&usb->lock);
}
