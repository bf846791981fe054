/* Stand-in for P_LSV2HN.DLL and the Heidenhain TNC control it talks to (a device, not
   rebuilt): a plain TNC whose file system is a folder of this machine. Settings:
   SYRAVIO_TNC_ROOT, the folder that is "TNC:\"; SYRAVIO_TNC_VERSION, its version string;
   SYRAVIO_TNC_SYSPARAMS, a file holding its 256-byte system parameter block. A call on a
   port that is not open, or with a setting missing, fails as a TNC that does not answer.
   Attribute bits set by HN_ChangeFileAttr are kept in memory; directories show 0x10.
   Raw messages go as telegrams of the LSV2 stand-in; an error response is "T_ER", an
   error code byte, the error text and a NUL. InfoProc is not called. */
#include <dirent.h>
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <sys/time.h>
#include <time.h>
#include <unistd.h>
#include "scomm.h"

#define ERRCOUNT (-9003)
#define ERR_NONE 0
#define ERR_NO_RESPONSE (-1)
#define ERR_RESPONSE (-2)
#define ERR_CANNOT_OVERWRITE (-5)
#define ERR_NO_MEMORY (-10)
#define ERR_NO_MORE_FILES (-11)
#define ERR_FILE_NOT_FOUND (-12)
#define ERR_FILE_READ (-13)
#define ERR_FILE_WRITE (-14)
#define ERR_NOT_SUPPORTED (-15)
#define ERR_NOT_FOUND_OR_PROTECTED (-17)
#define ERR_DIR_NOT_EMPTY (-18)
#define HN_MAXPATH 80
#define ATTR_DIR 0x10
#define MAXATTRS 256

typedef struct
{
    short Year, Month, Day, Hour, Minute, Second;
} TFDATE;

typedef struct
{
    char name[HN_MAXPATH];
    int size, attr;
    TFDATE date;
} HNENTRY;

typedef struct
{
    int count, pos;
    HNENTRY entry[];
} HNDIR;

static struct
{
    char path[SC_MAXPATH];
    int attr;
} hn_attrs[MAXATTRS];

unsigned char RS_TXLSV2(int Com, const unsigned char *cTx, short wCount, short *ErrorCode, unsigned char Master);
unsigned char RS_RXLSV2(int Com, unsigned char *cRx, short *wCount, short *ErrorCode);

static const char *hn_text(int code)
{
    switch (code)
    {
    case ERR_NONE: return "No error";
    case ERR_NO_RESPONSE: return "The TNC does not answer";
    case ERR_RESPONSE: return "The TNC answered with an error";
    case ERR_CANNOT_OVERWRITE: return "Cannot overwrite";
    case ERR_NO_MEMORY: return "Not enough memory";
    case ERR_NO_MORE_FILES: return "No more files";
    case ERR_FILE_NOT_FOUND: return "File not found";
    case ERR_FILE_READ: return "File read error";
    case ERR_FILE_WRITE: return "File write error";
    case ERR_NOT_SUPPORTED: return "Not supported";
    case ERR_NOT_FOUND_OR_PROTECTED: return "Not found or protected";
    case ERR_DIR_NOT_EMPTY: return "Directory not empty";
    }
    return "Unknown error";
}

/* records code as the port's last error and returns it */
static int hn_done(int Com, int code)
{
    pthread_mutex_lock(&sc_lock);
    SCPORT *p = sc_port(Com);
    if (p)
    {
        p->lasterror = code;
    }
    pthread_mutex_unlock(&sc_lock);
    return code;
}

/* the port's session when the port is open and the TNC is set up, else 0 */
static SCPORT *hn_session(int Com)
{
    return sc_is_open(Com) && getenv("SYRAVIO_TNC_ROOT") ? sc_port(Com) : 0;
}

/* resolves a TNC name ("TNC:\DIR\FILE", "\DIR", or relative to the current directory)
   into rel, the path below the root joined by '/', and host, the path on this machine */
static int hn_path(SCPORT *p, const char *name, char *rel, char *host)
{
    char buf[2 * SC_MAXPATH], *save;
    if (strncasecmp(name, "TNC:", 4) == 0)
    {
        name += 4;
    }
    snprintf(buf, sizeof(buf), "%s%s%s", *name == '\\' || *name == '/' ? "" : p->cwd, "/", name);
    *rel = 0;
    for (char *part = strtok_r(buf, "\\/", &save); part; part = strtok_r(0, "\\/", &save))
    {
        if (strcmp(part, "..") == 0)
        {
            char *last = strrchr(rel, '/');
            *(last ? last : rel) = 0;
        }
        else if (strcmp(part, ".") != 0 && strlen(rel) + strlen(part) + 2 < SC_MAXPATH)
        {
            strcat(strcat(rel, *rel ? "/" : ""), part);
        }
    }
    return snprintf(host, SC_MAXPATH, "%s%s%s", getenv("SYRAVIO_TNC_ROOT"), *rel ? "/" : "", rel) < SC_MAXPATH;
}

/* the slot of a host path's attribute bits, -1 if it has none; with add, a new slot */
static int hn_slot(const char *host, int add)
{
    int free = -1;
    for (int i = 0; i < MAXATTRS; i++)
    {
        if (strcmp(hn_attrs[i].path, host) == 0)
        {
            return i;
        }
        if (!hn_attrs[i].path[0] && free < 0)
        {
            free = i;
        }
    }
    if (add && free >= 0)
    {
        strcpy(hn_attrs[free].path, host);
        hn_attrs[free].attr = 0;
    }
    return add ? free : -1;
}

static void hn_date(time_t t, TFDATE *d)
{
    struct tm tm;
    localtime_r(&t, &tm);
    d->Year = (short)(tm.tm_year + 1900);
    d->Month = (short)(tm.tm_mon + 1);
    d->Day = (short)tm.tm_mday;
    d->Hour = (short)tm.tm_hour;
    d->Minute = (short)tm.tm_min;
    d->Second = (short)tm.tm_sec;
}

/* size, attributes and date of a host path; 0 when it is not there */
static int hn_stat(const char *host, HNENTRY *e)
{
    struct stat st;
    if (stat(host, &st) != 0)
    {
        return 0;
    }
    int slot = hn_slot(host, 0);
    e->size = (int)st.st_size;
    e->attr = (slot < 0 ? 0 : hn_attrs[slot].attr) | (S_ISDIR(st.st_mode) ? ATTR_DIR : 0);
    hn_date(st.st_mtime, &e->date);
    return 1;
}

static int hn_copy(const char *from, const char *to)
{
    char buf[8192];
    size_t n;
    FILE *in = fopen(from, "rb");
    if (!in)
    {
        return ERR_FILE_NOT_FOUND;
    }
    FILE *out = fopen(to, "wb");
    int ret = out ? ERR_NONE : ERR_FILE_WRITE;
    while (out && ret == ERR_NONE && (n = fread(buf, 1, sizeof(buf), in)) > 0)
    {
        ret = fwrite(buf, 1, n, out) == n ? ERR_NONE : ERR_FILE_WRITE;
    }
    ret = ret == ERR_NONE && ferror(in) ? ERR_FILE_READ : ret;
    fclose(in);
    if (out && fclose(out) != 0 && ret == ERR_NONE)
    {
        ret = ERR_FILE_WRITE;
    }
    return ret;
}

static int hn_errno(void)
{
    return errno == ENOENT || errno == ENOTDIR ? ERR_FILE_NOT_FOUND
        : errno == ENOTEMPTY || errno == EEXIST ? ERR_DIR_NOT_EMPTY : ERR_NOT_FOUND_OR_PROTECTED;
}

/* session and host path of a name, or return the error */
#define HN_OPEN(Com, name, rel, host) \
    char rel[SC_MAXPATH], host[SC_MAXPATH]; \
    SCPORT *p = hn_session(Com); \
    if (!p) return hn_done(Com, ERR_NO_RESPONSE); \
    if (!hn_path(p, (const char *)(name), rel, host)) return hn_done(Com, ERR_NOT_FOUND_OR_PROTECTED)

short HN_GetVersion(void)
{
    return 0x0100;
}

unsigned char HN_GetSetMasterFlag(int Com, unsigned char bIsMaster)
{
    pthread_mutex_lock(&sc_lock);
    SCPORT *p = sc_port(Com);
    unsigned char old = p ? (unsigned char)p->master : 0;
    if (p)
    {
        p->master = bIsMaster;
    }
    pthread_mutex_unlock(&sc_lock);
    return old;
}

int HN_GetLastError(int Com, char *pszErrorText, short *pwErrorLen)
{
    pthread_mutex_lock(&sc_lock);
    SCPORT *p = sc_port(Com);
    int code = p ? p->lasterror : ERR_NO_RESPONSE;
    pthread_mutex_unlock(&sc_lock);
    snprintf(pszErrorText, 256, "%s", hn_text(code));
    *pwErrorLen = (short)strlen(pszErrorText);
    return code;
}

/* areas: 1 INSPECT, 2 FILE */
static int hn_area(int Com, const char *area, int login)
{
    SCPORT *p = hn_session(Com);
    int bit = strcmp(area, "INSPECT") == 0 ? 1 : strcmp(area, "FILE") == 0 ? 2 : 0;
    if (!p)
    {
        return hn_done(Com, ERR_NO_RESPONSE);
    }
    if (!bit)
    {
        return hn_done(Com, ERR_RESPONSE);
    }
    p->areas = login ? p->areas | bit : p->areas & ~bit;
    return hn_done(Com, ERR_NONE);
}

int HN_LogIn(int Com, const char *pszArea)
{
    return hn_area(Com, pszArea, 1);
}

int HN_LogOut(int Com, const char *pszArea)
{
    return hn_area(Com, pszArea, 0);
}

int HN_GetTNCVersion(int Com, char *pszVersion)
{
    const char *version = getenv("SYRAVIO_TNC_VERSION");
    if (!hn_session(Com) || !version)
    {
        return hn_done(Com, ERR_NO_RESPONSE);
    }
    snprintf(pszVersion, 16, "%s", version);
    return hn_done(Com, ERR_NONE);
}

int HN_GetSystemParam(int Com, void *pSysPar)
{
    const char *name = getenv("SYRAVIO_TNC_SYSPARAMS");
    if (!hn_session(Com) || !name)
    {
        return hn_done(Com, ERR_NO_RESPONSE);
    }
    FILE *f = fopen(name, "rb");
    int ok = f && fread(pSysPar, 1, 256, f) == 256;
    if (f)
    {
        fclose(f);
    }
    return hn_done(Com, ok ? ERR_NONE : ERR_FILE_READ);
}

int HN_GetCurrentDir(int Com, char *pszCurrentDir, int *pdwFreeSpace)
{
    struct statvfs vfs;
    HN_OPEN(Com, "", rel, host);
    snprintf(pszCurrentDir, HN_MAXPATH, "TNC:\\%s", rel);
    for (char *c = pszCurrentDir; *c; c++)
    {
        *c = *c == '/' ? '\\' : *c;
    }
    unsigned long long space = statvfs(host, &vfs) == 0 ? (unsigned long long)vfs.f_bavail * vfs.f_frsize : 0;
    *pdwFreeSpace = space > 0x7FFFFFFF ? 0x7FFFFFFF : (int)space;
    return hn_done(Com, ERR_NONE);
}

int HN_ChangeDir(int Com, char *pszTNCPath)
{
    struct stat st;
    HN_OPEN(Com, pszTNCPath, rel, host);
    if (stat(host, &st) != 0 || !S_ISDIR(st.st_mode))
    {
        return hn_done(Com, ERR_FILE_NOT_FOUND);
    }
    strcpy(p->cwd, rel);
    return hn_done(Com, ERR_NONE);
}

int HN_MakeDir(int Com, char *pszTNCPath)
{
    HN_OPEN(Com, pszTNCPath, rel, host);
    if (mkdir(host, 0777) != 0)
    {
        return hn_done(Com, errno == EEXIST ? ERR_CANNOT_OVERWRITE : hn_errno());
    }
    return hn_done(Com, ERR_NONE);
}

int HN_RemoveDir(int Com, char *pszTNCPath)
{
    HN_OPEN(Com, pszTNCPath, rel, host);
    return hn_done(Com, !*rel || rmdir(host) != 0 ? hn_errno() : ERR_NONE);
}

int HN_FileExists(int Com, char *pszFileName, int *pdwFileSize, int *pdwAttr, TFDATE *pDate)
{
    HNENTRY e;
    HN_OPEN(Com, pszFileName, rel, host);
    if (!hn_stat(host, &e))
    {
        return hn_done(Com, ERR_FILE_NOT_FOUND);
    }
    *pdwFileSize = e.size;
    *pdwAttr = e.attr;
    *pDate = e.date;
    return hn_done(Com, ERR_NONE);
}

int HN_DeleteFile(int Com, char *pszFileName)
{
    HN_OPEN(Com, pszFileName, rel, host);
    if (unlink(host) != 0)
    {
        return hn_done(Com, hn_errno());
    }
    int slot = hn_slot(host, 0);
    if (slot >= 0)
    {
        hn_attrs[slot].path[0] = 0;
    }
    return hn_done(Com, ERR_NONE);
}

int HN_RenameFile(int Com, char *pszFromFileName, char *pszToFileName)
{
    char torel[SC_MAXPATH], tohost[SC_MAXPATH];
    HN_OPEN(Com, pszFromFileName, rel, host);
    if (!hn_path(p, pszToFileName, torel, tohost))
    {
        return hn_done(Com, ERR_NOT_FOUND_OR_PROTECTED);
    }
    if (rename(host, tohost) != 0)
    {
        return hn_done(Com, hn_errno());
    }
    int from = hn_slot(host, 0), to = hn_slot(tohost, 0);
    if (to >= 0)
    {
        hn_attrs[to].path[0] = 0;
    }
    if (from >= 0)
    {
        strcpy(hn_attrs[from].path, tohost);
    }
    return hn_done(Com, ERR_NONE);
}

int HN_CopyFile(int Com, char *pszFromFileName, char *pszToFileName)
{
    char torel[SC_MAXPATH], tohost[SC_MAXPATH];
    HN_OPEN(Com, pszFromFileName, rel, host);
    if (!hn_path(p, pszToFileName, torel, tohost))
    {
        return hn_done(Com, ERR_NOT_FOUND_OR_PROTECTED);
    }
    return hn_done(Com, hn_copy(host, tohost));
}

int HN_SetFileTime(int Com, char *pszFileName, TFDATE *pDate)
{
    struct tm tm = { 0 };
    struct timeval times[2] = { { 0 } };
    HN_OPEN(Com, pszFileName, rel, host);
    tm.tm_year = pDate->Year - 1900;
    tm.tm_mon = pDate->Month - 1;
    tm.tm_mday = pDate->Day;
    tm.tm_hour = pDate->Hour;
    tm.tm_min = pDate->Minute;
    tm.tm_sec = pDate->Second;
    tm.tm_isdst = -1;
    times[0].tv_sec = times[1].tv_sec = mktime(&tm);
    return hn_done(Com, utimes(host, times) != 0 ? hn_errno() : ERR_NONE);
}

int HN_ChangeFileAttr(int Com, char *pszFileName, unsigned char AttrBitIndex, unsigned char bSetOrClear)
{
    struct stat st;
    HN_OPEN(Com, pszFileName, rel, host);
    if (stat(host, &st) != 0)
    {
        return hn_done(Com, ERR_FILE_NOT_FOUND);
    }
    int slot = AttrBitIndex < 32 ? hn_slot(host, 1) : -1;
    if (slot < 0)
    {
        return hn_done(Com, AttrBitIndex < 32 ? ERR_NO_MEMORY : ERR_NOT_SUPPORTED);
    }
    if (bSetOrClear)
    {
        hn_attrs[slot].attr |= 1u << AttrBitIndex;
    }
    else
    {
        hn_attrs[slot].attr &= ~(1u << AttrBitIndex);
    }
    return hn_done(Com, ERR_NONE);
}

static int hn_visible(const struct dirent *d)
{
    return strcmp(d->d_name, ".") != 0 && strcmp(d->d_name, "..") != 0;
}

/* reads the current directory into *pDir; ERR_NO_MORE_FILES when it is empty */
int HN_FileFirst(int Com, HNDIR **pDir)
{
    struct dirent **names;
    char path[2 * SC_MAXPATH];
    HN_OPEN(Com, "", rel, host);
    int n = scandir(host, &names, hn_visible, alphasort);
    if (n < 0)
    {
        return hn_done(Com, ERR_FILE_NOT_FOUND);
    }
    HNDIR *dir = n ? malloc(sizeof(HNDIR) + n * sizeof(HNENTRY)) : 0;
    for (int i = 0; i < n; i++)
    {
        if (dir)
        {
            snprintf(path, sizeof(path), "%s/%s", host, names[i]->d_name);
            snprintf(dir->entry[i].name, HN_MAXPATH, "%s", names[i]->d_name);
            hn_stat(path, &dir->entry[i]);
        }
        free(names[i]);
    }
    free(names);
    if (dir)
    {
        dir->count = n;
        dir->pos = 0;
    }
    *pDir = dir;
    return hn_done(Com, !n ? ERR_NO_MORE_FILES : dir ? ERR_NONE : ERR_NO_MEMORY);
}

/* the entry of an open listing, or 0 with the error in *code */
static HNENTRY *hn_entry(int Com, HNDIR **pDir, int dwIndex, int *code)
{
    *code = !hn_session(Com) ? ERR_NO_RESPONSE : !*pDir || dwIndex < 0 || dwIndex >= (*pDir)->count ? ERR_NO_MORE_FILES : ERR_NONE;
    hn_done(Com, *code);
    return *code == ERR_NONE ? &(*pDir)->entry[dwIndex] : 0;
}

int HN_FileNext(int Com, HNDIR **pDir)
{
    int code;
    if (hn_entry(Com, pDir, 0, &code))
    {
        (*pDir)->pos++;
        hn_entry(Com, pDir, (*pDir)->pos, &code);
    }
    return code;
}

int HN_FileCount(int Com, HNDIR **pDir)
{
    int code;
    return hn_entry(Com, pDir, 0, &code) ? (*pDir)->count : 0;
}

int HN_FileName(int Com, HNDIR **pDir, int dwIndex, char *pszFileName, int dwBufferLen)
{
    int code;
    HNENTRY *e = hn_entry(Com, pDir, dwIndex, &code);
    if (e && dwBufferLen > 0)
    {
        snprintf(pszFileName, dwBufferLen, "%s", e->name);
    }
    return code;
}

int HN_FileAttr(int Com, HNDIR **pDir, int dwIndex, int *pdwAttr)
{
    int code;
    HNENTRY *e = hn_entry(Com, pDir, dwIndex, &code);
    if (e)
    {
        *pdwAttr = e->attr;
    }
    return code;
}

int HN_FileSize(int Com, HNDIR **pDir, int dwIndex, int *pdwFileSize)
{
    int code;
    HNENTRY *e = hn_entry(Com, pDir, dwIndex, &code);
    if (e)
    {
        *pdwFileSize = e->size;
    }
    return code;
}

int HN_FileTime(int Com, HNDIR **pDir, int dwIndex, TFDATE *pDate)
{
    int code;
    HNENTRY *e = hn_entry(Com, pDir, dwIndex, &code);
    if (e)
    {
        *pDate = e->date;
    }
    return code;
}

int HN_FileClose(int Com, HNDIR **pDir)
{
    free(*pDir);
    *pDir = 0;
    return hn_done(Com, ERR_NONE);
}

/* copies a file of this machine into the TNC */
int HN_SendFile(int Com, char *pszSourceFileName, char *pszDestFileName, void *InfoProc)
{
    HN_OPEN(Com, pszDestFileName, rel, host);
    return hn_done(Com, hn_copy(pszSourceFileName, host));
}

/* copies a TNC file out to this machine */
int HN_ReceiveFile(int Com, char *pszSourceFileName, char *pszDestFileName, void *InfoProc)
{
    HN_OPEN(Com, pszSourceFileName, rel, host);
    return hn_done(Com, hn_copy(host, pszDestFileName));
}

/* the text of an error response: "T_ER", the error code, the text, NUL */
int HN_ErrorFromResponse(const char *pszResponse, int wResponseLen, char *pszErrorText, int *pwErrorTextLen)
{
    int n = 0, room = *pwErrorTextLen > 0 ? *pwErrorTextLen : HN_MAXPATH;
    if (wResponseLen < 5 || memcmp(pszResponse, "T_ER", 4) != 0)
    {
        return ERR_NOT_SUPPORTED;
    }
    for (int i = 5; i < wResponseLen && pszResponse[i] && n < room - 1; i++)
    {
        pszErrorText[n++] = pszResponse[i];
    }
    pszErrorText[n] = 0;
    *pwErrorTextLen = n;
    return ERR_NONE;
}

int LSV2_TxMessage(int Com, unsigned char *pszRequest, int dwRequestCount)
{
    short err;
    if (!sc_is_open(Com) || dwRequestCount > 32767 || !RS_TXLSV2(Com, pszRequest, (short)dwRequestCount, &err, 1))
    {
        return hn_done(Com, ERR_NO_RESPONSE);
    }
    return hn_done(Com, ERR_NONE);
}

int LSV2_RxMessage(int Com, unsigned char *pszRxBuffer, int *pwRxBufferCount)
{
    short err, n = *pwRxBufferCount > 32767 ? 32767 : (short)*pwRxBufferCount;
    if (!sc_is_open(Com) || !RS_RXLSV2(Com, pszRxBuffer, &n, &err))
    {
        return hn_done(Com, sc_is_open(Com) && err == ERRCOUNT ? ERR_NO_MEMORY : ERR_NO_RESPONSE);
    }
    *pwRxBufferCount = n;
    return hn_done(Com, ERR_NONE);
}

int LSV2_TxRxMessage(int Com, unsigned char *pszRequest, int wRequestCount, unsigned char *pszRxBuffer, int *pwRxBufferCount)
{
    int ret = LSV2_TxMessage(Com, pszRequest, wRequestCount);
    return ret != ERR_NONE ? ret : LSV2_RxMessage(Com, pszRxBuffer, pwRxBufferCount);
}

int LSV2_RxTxMessage(int Com, unsigned char *pszRequest, int *pwRequestCount, unsigned char *pszResponse, int wResponseCount)
{
    int ret = LSV2_RxMessage(Com, pszRequest, pwRequestCount);
    return ret != ERR_NONE ? ret : LSV2_TxMessage(Com, pszResponse, wResponseCount);
}

/* a request and its answer; ERR_RESPONSE when the answer is an error response */
int LSV2_Exchange_Request(int Com, unsigned char *pszRequest, int wRequestCount, unsigned char *pszResponse, int *pwResponseCount)
{
    int ret = LSV2_TxRxMessage(Com, pszRequest, wRequestCount, pszResponse, pwResponseCount);
    if (ret == ERR_NONE && *pwResponseCount >= 4 && memcmp(pszResponse, "T_ER", 4) == 0)
    {
        ret = hn_done(Com, ERR_RESPONSE);
    }
    return ret;
}
