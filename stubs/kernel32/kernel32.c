/* Stands in for Windows' kernel32.dll under Mono: only the calls src/NativeMethods.cs declares.
 * A device that CreateFileA opens (a USB device path, \\.\COMn, LPTn) is a TCP connection to the
 * printer stand-in at KERNEL32_PRINTER_ADDRESS ("127.0.0.1:port", default 127.0.0.1:9100). Every
 * read and write completes within the call, so the overlapped calls, the events and
 * GetOverlappedResult only report what was done; an overlapped read that gets nothing stays pending
 * until CancelIo. The error codes are Windows' (errno carries them
 * to Marshal.GetLastWin32Error). */
#define _GNU_SOURCE
#include <arpa/inet.h>
#include <errno.h>
#include <netinet/in.h>
#include <netinet/tcp.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/socket.h>
#include <time.h>
#include <unistd.h>

typedef int BOOL;
typedef uint32_t DWORD;

typedef struct { uintptr_t Internal, InternalHigh; DWORD Offset, OffsetHigh; intptr_t hEvent; } OVERLAPPED;
typedef struct {
    DWORD DCBlength, BaudRate, Flags;
    uint16_t wReserved, XonLim, XoffLim;
    uint8_t ByteSize, Parity, StopBits;
    char XonChar, XoffChar, ErrorChar, EofChar, EvtChar;
    uint16_t wReserved1;
} DCB;
typedef struct { DWORD ReadIntervalTimeout, ReadTotalTimeoutMultiplier, ReadTotalTimeoutConstant,
                 WriteTotalTimeoutMultiplier, WriteTotalTimeoutConstant; } COMMTIMEOUTS;

#define INVALID_HANDLE_VALUE ((intptr_t)-1)
#define FILE_FLAG_OVERLAPPED 0x40000000
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_FUNCTION 1
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_OPERATION_ABORTED 995
#define ERROR_IO_INCOMPLETE 996
#define ERROR_IO_PENDING 997
#define ERROR_DEVICE_NOT_CONNECTED 1167
#define STATUS_PENDING 0x103
#define WAIT_TIMEOUT 258
#define WAIT_FAILED 0xFFFFFFFF
#define IOCTL_USBPRINT_GET_LPT_STATUS 0x220030
#define IOCTL_PAR_QUERY_DEVICE_ID 0x16000C
#define IOCTL_PAR_QUERY_DEVICE_ID_SIZE 0x160010
/* A read waits this long for its first byte when no read timeout was set. */
#define DEFAULT_READ_WAIT_MS 1000

enum { DEVICE = 1, EVENT };
struct object {
    int kind;
    int fd, overlapped;          /* DEVICE */
    OVERLAPPED *pending;         /* DEVICE: the read left pending, until CancelIo */
    char path[260];
    DCB dcb;
    COMMTIMEOUTS timeouts;
    int signaled, manualReset;   /* EVENT */
};

static struct object **objects;
static int capacity;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* Handles are multiples of 4 from 4 up, as Windows gives them. */
static intptr_t add(struct object *o)
{
    int i;
    pthread_mutex_lock(&lock);
    for (i = 0; i < capacity && objects[i]; i++)
        ;
    if (i == capacity) {
        objects = realloc(objects, (capacity + 64) * sizeof *objects);
        memset(objects + capacity, 0, 64 * sizeof *objects);
        capacity += 64;
    }
    objects[i] = o;
    pthread_mutex_unlock(&lock);
    return (intptr_t)(i + 1) * 4;
}

static struct object *find(intptr_t h, int kind)
{
    struct object *o = NULL;
    pthread_mutex_lock(&lock);
    if (h > 0 && h % 4 == 0 && h / 4 <= capacity)
        o = objects[h / 4 - 1];
    pthread_mutex_unlock(&lock);
    return o && (!kind || o->kind == kind) ? o : NULL;
}

static BOOL fail(int error)
{
    errno = error;
    return 0;
}

static void signal_event(intptr_t h)
{
    struct object *e = find(h, EVENT);
    if (e) {
        pthread_mutex_lock(&lock);
        e->signaled = 1;
        pthread_mutex_unlock(&lock);
    }
}

/* Waits until fd is readable (fd -1: only the time), at most ms; 0 when the time ran out. Mono's
 * runtime signals its threads, which ends poll() early: it goes on for the time left. */
static int wait_for(int fd, long ms)
{
    struct pollfd p = { .fd = fd, .events = POLLIN };
    struct timespec t;
    long end;
    int r;

    clock_gettime(CLOCK_MONOTONIC, &t);
    end = t.tv_sec * 1000L + t.tv_nsec / 1000000 + ms;
    while ((r = poll(&p, 1, ms)) < 0 && errno == EINTR) {
        clock_gettime(CLOCK_MONOTONIC, &t);
        ms = end - (t.tv_sec * 1000L + t.tv_nsec / 1000000);
        if (ms < 0)
            ms = 0;
    }
    return r;
}

/* Records the finished transfer in the OVERLAPPED (Internal = error, InternalHigh = bytes). */
static BOOL complete(OVERLAPPED *ov, int *done, int n, int error)
{
    if (done)
        *done = n;
    if (ov) {
        ov->Internal = error;
        ov->InternalHigh = n;
        signal_event(ov->hEvent);
    }
    return error ? fail(error) : 1;
}

intptr_t CreateFileA(const char *path, DWORD access, DWORD share, void *security, DWORD disposition,
                     DWORD flags, intptr_t template)
{
    const char *setting = getenv("KERNEL32_PRINTER_ADDRESS");
    char host[64] = "127.0.0.1";
    int port = 9100;
    struct sockaddr_in address = { .sin_family = AF_INET };
    int fd, one = 1;
    struct object *o;

    if (!path || !*path)
        return fail(ERROR_FILE_NOT_FOUND), INVALID_HANDLE_VALUE;
    if (setting && sscanf(setting, "%63[^:]:%d", host, &port) != 2)
        return fail(ERROR_FILE_NOT_FOUND), INVALID_HANDLE_VALUE;
    address.sin_port = htons(port);
    if (inet_pton(AF_INET, host, &address.sin_addr) != 1)
        return fail(ERROR_FILE_NOT_FOUND), INVALID_HANDLE_VALUE;
    fd = socket(AF_INET, SOCK_STREAM, 0);
    if (fd >= 0 && connect(fd, (struct sockaddr *)&address, sizeof address) != 0) {
        /* A connect that a signal interrupted goes on: wait for it and take its outcome. */
        struct pollfd p = { .fd = fd, .events = POLLOUT };
        int error = errno;
        socklen_t size = sizeof error;
        if (error == EINTR) {
            while (poll(&p, 1, -1) < 0 && errno == EINTR)
                ;
            getsockopt(fd, SOL_SOCKET, SO_ERROR, &error, &size);
        }
        if (error) {
            close(fd);
            fd = -1;
        }
    }
    if (fd < 0)
        return fail(ERROR_FILE_NOT_FOUND), INVALID_HANDLE_VALUE;
    setsockopt(fd, IPPROTO_TCP, TCP_NODELAY, &one, sizeof one);

    o = calloc(1, sizeof *o);
    o->kind = DEVICE;
    o->fd = fd;
    o->overlapped = (flags & FILE_FLAG_OVERLAPPED) != 0;
    snprintf(o->path, sizeof o->path, "%s", path);
    o->dcb.DCBlength = sizeof(DCB);
    o->dcb.BaudRate = 9600;
    o->dcb.Flags = 1;            /* fBinary */
    o->dcb.ByteSize = 8;
    return add(o);
}

/* Waits for the first byte as the read timeouts say, then takes what has arrived.
 * Returns 0 or a Windows error; *n = 0 when nothing came in time. */
static int receive(struct object *o, unsigned char *buffer, int length, int *n)
{
    long wait = o->timeouts.ReadTotalTimeoutConstant + (long)o->timeouts.ReadTotalTimeoutMultiplier * length;
    ssize_t r;

    *n = 0;
    if (wait_for(o->fd, wait ? wait : DEFAULT_READ_WAIT_MS) <= 0)
        return 0;
    while (*n < length) {
        r = recv(o->fd, buffer + *n, length - *n, MSG_DONTWAIT);
        if (r < 0 && errno == EINTR)
            continue;
        if (r <= 0)
            break;
        *n += r;
    }
    return *n ? 0 : ERROR_DEVICE_NOT_CONNECTED;   /* readable with no data: the printer hung up */
}

BOOL ReadFile(intptr_t h, unsigned char *buffer, int length, int *done, OVERLAPPED *ov)
{
    struct object *o = find(h, DEVICE);
    int n, error;

    if (!o)
        return fail(ERROR_INVALID_HANDLE);
    error = receive(o, buffer, length, &n);
    if (o->overlapped && !error && n == 0) {
        /* Nothing came: the read stays pending until CancelIo; nothing else completes it. */
        if (done)
            *done = 0;
        ov->Internal = STATUS_PENDING;
        ov->InternalHigh = 0;
        o->pending = ov;
        return fail(ERROR_IO_PENDING);
    }
    return complete(ov, done, n, error);
}

BOOL WriteFile(intptr_t h, const unsigned char *buffer, int length, int *done, OVERLAPPED *ov)
{
    struct object *o = find(h, DEVICE);
    int n = 0;
    ssize_t r;

    if (!o)
        return fail(ERROR_INVALID_HANDLE);
    while (n < length) {
        r = send(o->fd, buffer + n, length - n, MSG_NOSIGNAL);
        if (r < 0 && errno == EINTR)
            continue;
        if (r <= 0)
            break;
        n += r;
    }
    return complete(ov, done, n, n < length ? ERROR_DEVICE_NOT_CONNECTED : 0);
}

BOOL GetOverlappedResult(intptr_t h, OVERLAPPED *ov, int *transferred, BOOL wait)
{
    if (!find(h, DEVICE))
        return fail(ERROR_INVALID_HANDLE);
    if (ov->Internal == STATUS_PENDING)
        return fail(ERROR_IO_INCOMPLETE);
    *transferred = (int)ov->InternalHigh;
    return ov->Internal ? fail((int)ov->Internal) : 1;
}

/* Ends the pending read, if any, as aborted. */
BOOL CancelIo(intptr_t h)
{
    struct object *o = find(h, DEVICE);

    if (!o)
        return fail(ERROR_INVALID_HANDLE);
    if (o->pending)
        complete(o->pending, NULL, 0, ERROR_OPERATION_ABORTED);
    o->pending = NULL;
    return 1;
}

intptr_t CreateEventA(void *security, BOOL manualReset, BOOL initialState, const char *name)
{
    struct object *e = calloc(1, sizeof *e);
    e->kind = EVENT;
    e->manualReset = manualReset;
    e->signaled = initialState;
    return add(e);
}

/* An event is signaled by the transfer it was handed to; a device handle is signaled once its
 * transfers are done, which they always are. */
DWORD WaitForSingleObject(intptr_t h, int milliseconds)
{
    struct object *o = find(h, 0);
    int signaled;

    if (!o)
        return fail(ERROR_INVALID_HANDLE), WAIT_FAILED;
    if (o->kind == DEVICE)
        return 0;
    pthread_mutex_lock(&lock);
    signaled = o->signaled;
    if (signaled && !o->manualReset)
        o->signaled = 0;
    pthread_mutex_unlock(&lock);
    if (signaled)
        return 0;
    if (milliseconds > 0)
        wait_for(-1, milliseconds);
    return WAIT_TIMEOUT;
}

BOOL CloseHandle(intptr_t h)
{
    struct object *o = find(h, 0);

    if (!o)
        return fail(ERROR_INVALID_HANDLE);
    pthread_mutex_lock(&lock);
    objects[h / 4 - 1] = NULL;
    pthread_mutex_unlock(&lock);
    if (o->kind == DEVICE)
        close(o->fd);
    free(o);
    return 1;
}

BOOL GetCommState(intptr_t h, DCB *dcb)
{
    struct object *o = find(h, DEVICE);
    return o ? (*dcb = o->dcb, 1) : fail(ERROR_INVALID_HANDLE);
}

BOOL SetCommState(intptr_t h, DCB *dcb)
{
    struct object *o = find(h, DEVICE);
    return o ? (o->dcb = *dcb, 1) : fail(ERROR_INVALID_HANDLE);
}

BOOL GetCommTimeouts(intptr_t h, COMMTIMEOUTS *timeouts)
{
    struct object *o = find(h, DEVICE);
    return o ? (*timeouts = o->timeouts, 1) : fail(ERROR_INVALID_HANDLE);
}

BOOL SetCommTimeouts(intptr_t h, COMMTIMEOUTS *timeouts)
{
    struct object *o = find(h, DEVICE);
    return o ? (o->timeouts = *timeouts, 1) : fail(ERROR_INVALID_HANDLE);
}

/* The USB port status (1284 status byte: 0x08 no error, 0x10 selected) while the printer is
 * connected, and a parallel port's IEEE 1284 device ID, made from the path it was opened as. */
BOOL DeviceIoControl(intptr_t h, DWORD code, void *in, int inSize, unsigned char *out, int outSize,
                     int *returned, void *ov)
{
    struct object *o = find(h, DEVICE);
    int parallel, size;
    char id[300];
    struct pollfd p;
    char c;

    if (!o)
        return fail(ERROR_INVALID_HANDLE);
    parallel = strcasestr(o->path, "LPT") != NULL;
    snprintf(id, sizeof id, "CLS:PRINTER;DES:%s;", o->path);
    size = strlen(id) + 1;
    *returned = 0;
    if (code == IOCTL_USBPRINT_GET_LPT_STATUS && !parallel) {
        p.fd = o->fd;
        p.events = POLLIN;
        if (poll(&p, 1, 0) > 0 && recv(o->fd, &c, 1, MSG_PEEK | MSG_DONTWAIT) == 0)
            return fail(ERROR_DEVICE_NOT_CONNECTED);
        if (outSize < 1)
            return fail(ERROR_INSUFFICIENT_BUFFER);
        out[0] = 0x18;
        *returned = 1;
        return 1;
    }
    if (code == IOCTL_PAR_QUERY_DEVICE_ID_SIZE && parallel) {
        if (outSize < (int)sizeof(DWORD))
            return fail(ERROR_INSUFFICIENT_BUFFER);
        *(DWORD *)out = size;
        *returned = sizeof(DWORD);
        return 1;
    }
    if (code == IOCTL_PAR_QUERY_DEVICE_ID && parallel) {
        if (outSize < size)
            return fail(ERROR_INSUFFICIENT_BUFFER);
        memcpy(out, id, size);
        *returned = size;
        return 1;
    }
    return fail(ERROR_INVALID_FUNCTION);
}
