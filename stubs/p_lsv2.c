/* Stand-in for P_LSV2.DLL, the LSV2 telegram protocol, on the serial stand-in's ports.
   A telegram is its data with every DLE doubled, closed by DLE ETX and a block check
   byte: the XOR of every byte sent before it. There is no ACK/NAK handshake: the Master
   and bLast flags are taken and not used. A file goes as a run of telegrams closed by an
   empty telegram (the end mark). */
#include <stdio.h>
#include <time.h>
#include "scomm.h"

#define DLE 0x10
#define ETX 0x03
#define BCC_HEIDENHAIN 4
#define MAXBUFFER_HEIDENHAIN 256
#define ERRCOUNT (-9003)
#define ERRNAK (-9010)
#define ERRMASTER (-9011)
#define ERRBREAK (-9013)            /* not in P_LSV2: the transfer was stopped by RS_BreakLSV2 */
#define ERR_FILE_READ (-13)
#define ERR_FILE_WRITE (-14)

int ComBufferFlush(int Com, int Buffer);

/* the open port with its LSV2 settings, their defaults set on first use; 0 if not open */
static SCPORT *lsv2_port(int Com)
{
    pthread_mutex_lock(&sc_lock);
    SCPORT *p = sc_port(Com);
    if (p && !p->open)
    {
        p = 0;
    }
    if (p && p->bufsize == 0)
    {
        p->bcctype = BCC_HEIDENHAIN;
        p->bufsize = MAXBUFFER_HEIDENHAIN;
        p->ta = p->tb = 3000;
        p->tr = 24000;
        p->tgz = 30000;
        p->tz = 200;
    }
    pthread_mutex_unlock(&sc_lock);
    return p;
}

static unsigned char lsv2_fail(short *ErrorCode, int code)
{
    *ErrorCode = (short)code;
    return 0;
}

static long lsv2_now(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1000L + t.tv_nsec / 1000000L;
}

short RS_LSV2Version(void)
{
    return 0x0100;
}

void RS_SetBCCType(int Com, unsigned char nBCCType, short wBufferSize)
{
    SCPORT *p = lsv2_port(Com);
    if (p)
    {
        p->bcctype = nBCCType;
        p->bufsize = wBufferSize;
    }
}

void RS_SetTimeLSV2(int Com, int Ta, int Tb, int Tr, int Tgz, int Tz)
{
    SCPORT *p = lsv2_port(Com);
    if (p)
    {
        p->ta = Ta;
        p->tb = Tb;
        p->tr = Tr;
        p->tgz = Tgz;
        p->tz = Tz;
    }
}

short RS_LSV2GetSetBufferSize(int Com, short wNewMaxBufferSize)
{
    SCPORT *p = lsv2_port(Com);
    short old = p ? (short)p->bufsize : 0;
    if (p && wNewMaxBufferSize > 0)
    {
        p->bufsize = wNewMaxBufferSize;
    }
    return old;
}

void RS_BreakLSV2(int Com)
{
    pthread_mutex_lock(&sc_lock);
    SCPORT *p = sc_port(Com);
    if (p && p->open)
    {
        p->lsv2break = 1;
        sc_signal();
    }
    pthread_mutex_unlock(&sc_lock);
}

/* sends one telegram */
static unsigned char lsv2_tx(int Com, const unsigned char *cTx, int wCount, short *ErrorCode)
{
    unsigned char frame[2 * 32768 + 3];
    SCPORT *p = lsv2_port(Com);
    if (!p)
    {
        return lsv2_fail(ErrorCode, ERRMASTER);
    }
    if (wCount < 0 || wCount > p->bufsize)
    {
        return lsv2_fail(ErrorCode, ERRCOUNT);
    }
    int n = 0;
    unsigned char bcc = 0;
    for (int i = 0; i < wCount; i++)
    {
        if (cTx[i] == DLE)
        {
            frame[n++] = DLE;
        }
        frame[n++] = cTx[i];
    }
    frame[n++] = DLE;
    frame[n++] = ETX;
    for (int i = 0; i < n; i++)
    {
        bcc ^= frame[i];
    }
    frame[n++] = bcc;
    return sc_write(Com, frame, n, p->ta) == n ? 1 : lsv2_fail(ErrorCode, ERRMASTER);
}

/* receives one telegram: its first byte within Tr, all of it within Tgz, the block check within Tb */
static unsigned char lsv2_rx(int Com, unsigned char *cRx, short *wCount, short *ErrorCode)
{
    SCPORT *p = lsv2_port(Com);
    if (!p)
    {
        return lsv2_fail(ErrorCode, ERRMASTER);
    }
    long start = lsv2_now();
    int n = 0, dle = 0, timeout = p->tr;
    unsigned char b, bcc = 0;
    for (;;)
    {
        if (!sc_read(Com, &b, 1, timeout, &p->lsv2break))
        {
            return lsv2_fail(ErrorCode, p->lsv2break ? ERRBREAK : ERRMASTER);
        }
        timeout = (int)(p->tgz - (lsv2_now() - start));
        timeout = timeout < 0 ? 0 : timeout;
        bcc ^= b;
        if (!dle && b == DLE)
        {
            dle = 1;
            continue;
        }
        if (dle && b == ETX)
        {
            break;
        }
        dle = 0;
        if (n < *wCount)
        {
            cRx[n] = b;
        }
        n++;
    }
    if (!sc_read(Com, &b, 1, p->tb, &p->lsv2break))
    {
        return lsv2_fail(ErrorCode, p->lsv2break ? ERRBREAK : ERRMASTER);
    }
    if (b != bcc)
    {
        return lsv2_fail(ErrorCode, ERRNAK);
    }
    if (n > *wCount)
    {
        return lsv2_fail(ErrorCode, ERRCOUNT);
    }
    *wCount = (short)n;
    return 1;
}

/* a call from outside starts with no break pending */
static void lsv2_start(int Com)
{
    pthread_mutex_lock(&sc_lock);
    SCPORT *p = sc_port(Com);
    if (p)
    {
        p->lsv2break = 0;
    }
    pthread_mutex_unlock(&sc_lock);
}

/* drops what is half received */
void RS_ResetLSV2(int Com)
{
    ComBufferFlush(Com, 0);
    lsv2_start(Com);
}

unsigned char RS_TXLSV2(int Com, const unsigned char *cTx, short wCount, short *ErrorCode, unsigned char Master)
{
    return lsv2_tx(Com, cTx, wCount, ErrorCode);
}

unsigned char RS_TXLSV2_Ex(int Com, const unsigned char *cTx, short wCount, short *ErrorCode, unsigned char Master, unsigned char bLast)
{
    return lsv2_tx(Com, cTx, wCount, ErrorCode);
}

unsigned char RS_RXLSV2(int Com, unsigned char *cRx, short *wCount, short *ErrorCode)
{
    lsv2_start(Com);
    return lsv2_rx(Com, cRx, wCount, ErrorCode);
}

unsigned char RS_TXFILE_LSV2(int Com, const char *FName, short *ErrorCode)
{
    unsigned char buf[32768];
    SCPORT *p = lsv2_port(Com);
    FILE *f = p ? fopen(FName, "rb") : 0;
    if (!f)
    {
        return lsv2_fail(ErrorCode, p ? ERR_FILE_READ : ERRMASTER);
    }
    lsv2_start(Com);
    int n, ok = 1;
    do
    {
        n = (int)fread(buf, 1, p->bufsize > 0 ? p->bufsize : 0, f);
        if (p->lsv2break)
        {
            ok = lsv2_fail(ErrorCode, ERRBREAK);
        }
        else
        {
            ok = lsv2_tx(Com, buf, n, ErrorCode);
        }
    }
    while (ok && n > 0);    /* the last telegram is empty: the end mark */
    fclose(f);
    return ok;
}

unsigned char RS_RXFILE_LSV2(int Com, const char *FName, short *ErrorCode)
{
    unsigned char buf[32768];
    SCPORT *p = lsv2_port(Com);
    FILE *f = p ? fopen(FName, "wb") : 0;
    if (!f)
    {
        return lsv2_fail(ErrorCode, p ? ERR_FILE_WRITE : ERRMASTER);
    }
    lsv2_start(Com);
    short n;
    int ok;
    do
    {
        n = (short)p->bufsize;
        ok = lsv2_rx(Com, buf, &n, ErrorCode);
        if (ok && fwrite(buf, 1, n, f) != (size_t)n)
        {
            ok = lsv2_fail(ErrorCode, ERR_FILE_WRITE);
        }
    }
    while (ok && n > 0);
    if (fclose(f) != 0 && ok)
    {
        ok = lsv2_fail(ErrorCode, ERR_FILE_WRITE);
    }
    if (!ok)
    {
        remove(FName);
    }
    return ok;
}
