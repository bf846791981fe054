/* Stand-in for the native comm engine (SCOMM32.DLL, P_LSV2.DLL, P_LSV2HN.DLL):
   the port table that the serial, LSV2 and TNC stand-ins share in one library. */
#ifndef SCOMM_H
#define SCOMM_H

#include <pthread.h>

#define SC_MAXPORTS 256
#define SC_RXSIZE 65536
#define SC_MAXPATH 1024

typedef struct
{
    int open;
    int dtr, rts, brk;
    int baud, parity, databits, stopbits, handshake;
    unsigned char rx[SC_RXSIZE];        /* receive ring buffer */
    int rxhead, rxcount;
    /* LSV2 */
    int bcctype, bufsize;
    int ta, tb, tr, tgz, tz;
    int lsv2break;
    /* TNC session */
    int master, areas, lasterror;
    char cwd[SC_MAXPATH];               /* current TNC directory, "" is the root */
} SCPORT;

extern pthread_mutex_t sc_lock;

/* the port, or 0 when Com is out of range; call with sc_lock held */
SCPORT *sc_port(int Com);
/* reads up to count bytes, waiting up to timeout ms for all; stops early when *stop is set */
int sc_read(int Com, unsigned char *buf, int count, int timeout, const int *stop);
/* writes count bytes to the peer, waiting up to timeout ms for room */
int sc_write(int Com, const unsigned char *buf, int count, int timeout);
int sc_is_open(int Com);
/* wakes every waiting read and write; call with sc_lock held */
void sc_signal(void);

#endif
