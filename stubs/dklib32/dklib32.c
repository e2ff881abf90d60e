/*
 * Stand-in for dklib32.dll, the native Windows Digital Keys library, which can't be had here.
 * Built into libdklib32.so, which Mono loads for [DllImport("dklib32.dll")]. It exports the four
 * functions VFPNet.VELRADEX imports and does the encryption by running GnuPG (gpg) on the caller's
 * text with the loaded pubring. The event numbers below other than 21 are this stand-in's own.
 */
#define _XOPEN_SOURCE 700
#include <fcntl.h>
#include <ftw.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/wait.h>
#include <unistd.h>

typedef void (*Callback)(int what, void *paramA, void *paramB, void *appData);

/* The layouts of TdkLoadKeyringsParam and TdkEncodeParam as Mono marshals them. */
typedef struct {
    uint32_t cbSize;
    const char *lpszPubring;
    const char *lpszSecring;
    const char *lpszRandseed;
    int32_t bUseSmartCard;
    int32_t bUseKeyboard;
    int32_t dwReaderComIndex;
    uint32_t dwDefaultKeyIdA;
    uint32_t dwDefaultKeyIdB;
    Callback lpfnLoadKeyringsCallback;
    void *lpAppData;
} TdkLoadKeyringsParam;

typedef struct {
    uint32_t cbSize;
    const char *Rcpts;
    uint32_t nRcpts;
    int32_t bEncrypt;
    int32_t bSign;
    int32_t bCompress;
    int32_t bEncryptDefKey;
    const char *lpSource;
    uint32_t srcSize;
    Callback lpfnEncodeCallback;
    void *lpAppData;
    void *Reserved;
    void *lpRcpIds;
    uint32_t bBinary;
} TdkEncodeParam;

enum {
    ERROR_DK_NO_ERROR = 0,
    ERROR_DK_INVALID_PARAMETER = 2,
    ERROR_DK_ALREADY_INITIALIZED = 3,
    ERROR_DK_LOAD_PUBRING = 5,
    ERROR_DK_LOAD_SECRING = 6,
    ERROR_DK_NOT_INITIALIZED = 11,
    ERROR_DK_CANT_ENCRYPT = 23,
    ERROR_DK_PUBKEY_NOT_FOUND = 24
};

enum { EVENT_FILE_ERROR = 1, EVENT_PUBKEY_NOT_FOUND = 2, EVENT_OUTPUT = 21 };

static uint32_t last_error;
static char *pubring;

/* A Windows path with '\' separators, read as a path here. */
static char *unix_path(const char *path)
{
    char *copy = strdup(path), *c;
    for (c = copy; *c; c++)
        if (*c == '\\')
            *c = '/';
    return copy;
}

static int succeed(void)
{
    last_error = ERROR_DK_NO_ERROR;
    return 1;
}

static int fail(uint32_t code)
{
    last_error = code;
    return 0;
}

static int readable(const char *path)
{
    if (!path)
        return 0;
    char *p = unix_path(path);
    int ok = access(p, R_OK) == 0;
    free(p);
    return ok;
}

/* Tells the caller's callback which keyring file failed, then fails with code. */
static int load_failed(TdkLoadKeyringsParam *p, const char *path, uint32_t code)
{
    p->lpfnLoadKeyringsCallback(EVENT_FILE_ERROR, (void *)path, (void *)(intptr_t)code, p->lpAppData);
    return fail(code);
}

int DK_LoadKeyrings(TdkLoadKeyringsParam *p)
{
    if (pubring)
        return fail(ERROR_DK_ALREADY_INITIALIZED);
    if (!p || p->cbSize != sizeof(TdkLoadKeyringsParam))
        return fail(ERROR_DK_INVALID_PARAMETER);
    if (!readable(p->lpszPubring))
        return load_failed(p, p->lpszPubring, ERROR_DK_LOAD_PUBRING);
    if (!readable(p->lpszSecring))
        return load_failed(p, p->lpszSecring, ERROR_DK_LOAD_SECRING);
    pubring = unix_path(p->lpszPubring);
    return succeed();
}

static int remove_entry(const char *path, const struct stat *st, int type, struct FTW *ftw)
{
    return remove(path);
}

static int write_file(const char *path, const char *data, size_t size)
{
    FILE *f = fopen(path, "wb");
    if (!f)
        return 0;
    int ok = fwrite(data, 1, size, f) == size;
    return fclose(f) == 0 && ok;
}

static char *read_file(const char *path, size_t *size)
{
    FILE *f = fopen(path, "rb");
    if (!f)
        return NULL;
    char *data = NULL;
    if (fseek(f, 0, SEEK_END) == 0 && (*size = ftell(f)) != (size_t)-1 && fseek(f, 0, SEEK_SET) == 0) {
        data = calloc(*size + 1, 1);
        if (fread(data, 1, *size, f) != *size) {
            free(data);
            data = NULL;
        }
    }
    fclose(f);
    return data;
}

/* Runs gpg with stdin and stdout on the given files; returns its exit status, -1 if it didn't run. */
static int run_gpg(char *const argv[], const char *in, const char *out)
{
    pid_t pid = fork();
    if (pid == 0) {
        int fin = open(in, O_RDONLY), fout = open(out, O_WRONLY | O_CREAT | O_TRUNC, 0600);
        int fnull = open("/dev/null", O_WRONLY);
        if (fin < 0 || fout < 0 || fnull < 0 || dup2(fin, 0) < 0 || dup2(fout, 1) < 0 || dup2(fnull, 2) < 0)
            _exit(127);
        execvp("gpg", argv);
        _exit(127);
    }
    int status;
    if (pid < 0 || waitpid(pid, &status, 0) < 0 || !WIFEXITED(status))
        return -1;
    return WEXITSTATUS(status);
}

int DK_Encode(TdkEncodeParam *p)
{
    if (!pubring)
        return fail(ERROR_DK_NOT_INITIALIZED);
    if (!p || p->cbSize != sizeof(TdkEncodeParam) || !p->Rcpts || !p->lpSource)
        return fail(ERROR_DK_INVALID_PARAMETER);

    const char *tmp = getenv("TMPDIR");
    char home[4096], in[4200], out[4200], status[4200];
    snprintf(home, sizeof home, "%s/dklib32.XXXXXX", tmp && *tmp ? tmp : "/tmp");
    if (!mkdtemp(home))
        return fail(ERROR_DK_CANT_ENCRYPT);
    snprintf(in, sizeof in, "%s/source", home);
    snprintf(out, sizeof out, "%s/message.asc", home);
    snprintf(status, sizeof status, "%s/status", home);

    /* Mono marshals the source as UTF-8, so srcSize (UTF-16 characters) does not count its bytes. */
    char *const argv[] = {"gpg", "--homedir", home, "--batch", "--no-default-keyring", "--keyring", pubring,
                          "--trust-model", "always", "--status-file", status, "--armor", "--encrypt",
                          "-r", (char *)p->Rcpts, NULL};
    int ok = 0;
    uint32_t code = ERROR_DK_CANT_ENCRYPT;
    if (write_file(in, p->lpSource, strlen(p->lpSource))) {
        int rc = run_gpg(argv, in, out);
        size_t size = 0, status_size;
        char *message = rc == 0 ? read_file(out, &size) : NULL;
        char *report = rc > 0 ? read_file(status, &status_size) : NULL;
        if (message) {
            ok = 1;
            p->lpfnEncodeCallback(EVENT_OUTPUT, message, (void *)(intptr_t)size, p->lpAppData);
        } else if (report && strstr(report, "[GNUPG:] INV_RECP")) {
            code = ERROR_DK_PUBKEY_NOT_FOUND;
            p->lpfnEncodeCallback(EVENT_PUBKEY_NOT_FOUND, (void *)p->Rcpts, (void *)(intptr_t)code, p->lpAppData);
        }
        free(message);
        free(report);
    }
    nftw(home, remove_entry, 8, FTW_DEPTH | FTW_PHYS);
    if (!ok)
        return fail(code);
    return succeed();
}

uint32_t DK_GetLastError(void)
{
    return last_error;
}

int DK_Free(void)
{
    free(pubring);
    pubring = NULL;
    return succeed();
}
