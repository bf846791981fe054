/* Stand-in for the serial functions of the native comm engine (SCOMM32.DLL):
   a virtual null-modem cable in memory. Ports come in pairs (COM1-COM2, COM3-COM4, ...);
   what one port writes arrives in its peer's receive buffer, and the peer sees this
   port's DTR as DSR and CD. Setting: SYRAVIO_COM_PORTS, the number of ports (default 8). */
#include <errno.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include "scomm.h"

pthread_mutex_t sc_lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t sc_data = PTHREAD_COND_INITIALIZER;
static SCPORT sc_ports[SC_MAXPORTS];

static int sc_count(void)
{
    const char *s = getenv("SYRAVIO_COM_PORTS");
    int n = s ? atoi(s) : 8;
    return n < 0 ? 0 : n > SC_MAXPORTS ? SC_MAXPORTS : n;
}

SCPORT *sc_port(int Com)
{
    return Com >= 0 && Com < sc_count() ? &sc_ports[Com] : 0;
}

static SCPORT *sc_open_port(int Com)
{
    SCPORT *p = sc_port(Com);
    return p && p->open ? p : 0;
}

static SCPORT *sc_peer(int Com)
{
    return sc_open_port(Com ^ 1);
}

/* waits on the data signal until the deadline; 0 once it has passed */
static int sc_wait(const struct timespec *deadline)
{
    return pthread_cond_timedwait(&sc_data, &sc_lock, deadline) != ETIMEDOUT;
}

static void sc_deadline(struct timespec *t, int timeout)
{
    clock_gettime(CLOCK_REALTIME, t);
    t->tv_sec += timeout / 1000;
    t->tv_nsec += (long)(timeout % 1000) * 1000000L;
    if (t->tv_nsec >= 1000000000L)
    {
        t->tv_sec++;
        t->tv_nsec -= 1000000000L;
    }
}

int sc_read(int Com, unsigned char *buf, int count, int timeout, const int *stop)
{
    struct timespec deadline;
    SCPORT *p;
    int n = 0, more = 1;
    sc_deadline(&deadline, timeout);
    pthread_mutex_lock(&sc_lock);
    while ((p = sc_open_port(Com)) && n < count && more && !(stop && *stop))
    {
        if (p->rxcount == 0)
        {
            more = sc_wait(&deadline);
            continue;
        }
        buf[n++] = p->rx[p->rxhead];
        p->rxhead = (p->rxhead + 1) % SC_RXSIZE;
        p->rxcount--;
        pthread_cond_broadcast(&sc_data);
    }
    pthread_mutex_unlock(&sc_lock);
    return n;
}

int sc_write(int Com, const unsigned char *buf, int count, int timeout)
{
    struct timespec deadline;
    SCPORT *p, *q;
    int n = 0, more = 1;
    sc_deadline(&deadline, timeout);
    pthread_mutex_lock(&sc_lock);
    while ((p = sc_open_port(Com)) && n < count && more)
    {
        if (!(q = sc_peer(Com)))
        {
            n = count;              /* nobody on the other end: the bytes are lost */
            break;
        }
        if (q->rxcount == SC_RXSIZE)
        {
            more = sc_wait(&deadline);
            continue;
        }
        q->rx[(q->rxhead + q->rxcount++) % SC_RXSIZE] = buf[n++];
        pthread_cond_broadcast(&sc_data);
    }
    pthread_mutex_unlock(&sc_lock);
    return n;
}

void sc_signal(void)
{
    pthread_cond_broadcast(&sc_data);
}

int sc_is_open(int Com)
{
    pthread_mutex_lock(&sc_lock);
    int open = sc_open_port(Com) != 0;
    pthread_mutex_unlock(&sc_lock);
    return open;
}

/* 0: not there, 1: present and free, 2: present and in use */
int ComPortPresent(int Com)
{
    pthread_mutex_lock(&sc_lock);
    SCPORT *p = sc_port(Com);
    int ret = p ? (p->open ? 2 : 1) : 0;
    pthread_mutex_unlock(&sc_lock);
    return ret;
}

int ComInit(int Com)
{
    pthread_mutex_lock(&sc_lock);
    SCPORT *p = sc_port(Com);
    int ok = p && !p->open;
    if (ok)
    {
        memset(p, 0, sizeof(*p));
        p->open = 1;
    }
    pthread_mutex_unlock(&sc_lock);
    return ok;
}

int ComReset(int Com)
{
    pthread_mutex_lock(&sc_lock);
    SCPORT *p = sc_open_port(Com);
    if (p)
    {
        p->open = p->dtr = p->rts = p->brk = 0;
        pthread_cond_broadcast(&sc_data);
    }
    pthread_mutex_unlock(&sc_lock);
    return p != 0;
}

int ComSetState(int Com, int BaudRate, unsigned char Parity, unsigned char DataBits, unsigned char StopBits, int Handshake)
{
    pthread_mutex_lock(&sc_lock);
    SCPORT *p = sc_open_port(Com);
    if (p)
    {
        p->baud = BaudRate;
        p->parity = Parity;
        p->databits = DataBits;
        p->stopbits = StopBits;
        p->handshake = Handshake;
    }
    pthread_mutex_unlock(&sc_lock);
    return p != 0;
}

/* Buffer 0: bytes received and not read; 1: bytes not yet sent, always 0 here */
int ComBufferUsed(int Com, int Buffer)
{
    pthread_mutex_lock(&sc_lock);
    SCPORT *p = sc_open_port(Com);
    int n = p && Buffer == 0 ? p->rxcount : 0;
    pthread_mutex_unlock(&sc_lock);
    return n;
}

int ComBufferFlush(int Com, int Buffer)
{
    pthread_mutex_lock(&sc_lock);
    SCPORT *p = sc_open_port(Com);
    if (p && Buffer == 0)
    {
        p->rxhead = p->rxcount = 0;
        pthread_cond_broadcast(&sc_data);
    }
    pthread_mutex_unlock(&sc_lock);
    return p != 0;
}

enum { SC_DTR, SC_RTS, SC_BRK };

/* sets (value 0 or 1) or reads (value -1) a line of an open port */
static int sc_line(int Com, int line, int value)
{
    pthread_mutex_lock(&sc_lock);
    SCPORT *p = sc_open_port(Com);
    int ret = 0;
    if (p)
    {
        int *l = line == SC_DTR ? &p->dtr : line == SC_RTS ? &p->rts : &p->brk;
        if (value >= 0)
        {
            *l = value;
        }
        ret = *l;
    }
    pthread_mutex_unlock(&sc_lock);
    return p && (value >= 0 || ret);
}

int ComDTROn(int Com) { return sc_line(Com, SC_DTR, 1); }
int ComDTROff(int Com) { return sc_line(Com, SC_DTR, 0); }
int ComRTSOn(int Com) { return sc_line(Com, SC_RTS, 1); }
int ComRTSOff(int Com) { return sc_line(Com, SC_RTS, 0); }
int ComStateDTR(int Com) { return sc_line(Com, SC_DTR, -1); }
int ComStateRTS(int Com) { return sc_line(Com, SC_RTS, -1); }
int ComBreak(int Com, int On) { return sc_line(Com, SC_BRK, On != 0); }

/* the peer's DTR, wired to this port's DSR and CD */
int ComStateDSR(int Com)
{
    pthread_mutex_lock(&sc_lock);
    SCPORT *q = sc_open_port(Com) ? sc_peer(Com) : 0;
    int on = q && q->dtr;
    pthread_mutex_unlock(&sc_lock);
    return on;
}

int ComStateDCD(int Com)
{
    return ComStateDSR(Com);
}

int ComWrite(int Com, unsigned char Ch)
{
    return sc_write(Com, &Ch, 1, 0);
}

int RS_RXInTime(int Com, unsigned char *Ch, int Timeout)
{
    return sc_read(Com, Ch, 1, Timeout, 0);
}

int ComReadBlock(int Com, unsigned char *Buffer, int Count, int Timeout)
{
    return sc_read(Com, Buffer, Count, Timeout, 0);
}

int ComWriteBlock(int Com, const unsigned char *Buffer, int Count, int Timeout)
{
    return sc_write(Com, Buffer, Count, Timeout);
}
