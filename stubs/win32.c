/*
 * Stand-in for the Windows behaviour that CylaLio relies on, preloaded into Mono (LD_PRELOAD) by
 * stubs/netns.sh. Not part of the library.
 *
 * ioctl: Windows accepts SIO_RCVALL (IOControlCode.ReceiveAll) on a raw socket; Mono hands it to
 * Linux, which refuses it. That one request succeeds here; every other goes to libc.
 *
 * kernel32 file mappings: named sections shared between processes, on POSIX shared memory.
 * A handle holds the section's descriptor and size; the handle that created a section removes its
 * name when closed. Failures return zero, as Windows does, and leave errno as the last error.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <unistd.h>

#define SIO_RCVALL 0x98000001u
#define ERROR_ALREADY_EXISTS 183
#define ERROR_INVALID_HANDLE 6

int ioctl(int fd, unsigned long request, ...)
{
    static int (*next_ioctl)(int, unsigned long, void *);
    va_list args;
    void *argument;

    va_start(args, request);
    argument = va_arg(args, void *);
    va_end(args);

    if ((unsigned int)request == SIO_RCVALL)
        return 0;
    if (!next_ioctl)
        next_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    return next_ioctl(fd, request, argument);
}

struct section {
    int fd;
    size_t size;
    char *name; /* set when this handle created the section */
};

struct view {
    void *address;
    size_t size;
    struct view *next;
};

static struct view *views;
static pthread_mutex_t views_lock = PTHREAD_MUTEX_INITIALIZER;

static char *shm_name(const char *name)
{
    char *path = malloc(strlen(name) + 2);
    char *c;

    path[0] = '/';
    strcpy(path + 1, name);
    for (c = path + 1; *c; c++)
        if (*c == '/')
            *c = '_';
    return path;
}

static struct section *open_section(const char *name, int create, size_t size)
{
    char *path;
    struct section *section;
    struct stat status;
    int fd, created = 0;

    if (!name) {
        errno = ERROR_INVALID_HANDLE;
        return NULL;
    }
    path = shm_name(name);
    fd = create ? shm_open(path, O_RDWR | O_CREAT | O_EXCL, 0600) : -1;
    if (fd >= 0) {
        created = 1;
        if (ftruncate(fd, size) != 0) {
            close(fd);
            shm_unlink(path);
            fd = -1;
        }
    } else if (!create || errno == EEXIST) {
        fd = shm_open(path, O_RDWR, 0);
    }
    if (fd < 0 || fstat(fd, &status) != 0) {
        if (fd >= 0)
            close(fd);
        free(path);
        return NULL;
    }
    section = malloc(sizeof *section);
    section->fd = fd;
    section->size = (size_t)status.st_size;
    section->name = created ? path : NULL;
    if (!created)
        free(path);
    errno = created ? 0 : ERROR_ALREADY_EXISTS;
    return section;
}

void *CreateFileMapping(void *file, void *attributes, uint32_t protect, uint32_t size_high,
                        uint32_t size_low, const char *name)
{
    return open_section(name, 1, size_low);
}

void *OpenFileMapping(uint32_t access, int32_t inherit, const char *name)
{
    return open_section(name, 0, 0);
}

void *MapViewOfFile(void *handle, uint32_t access, uint32_t offset_high, uint32_t offset_low,
                    uint32_t bytes)
{
    struct section *section = handle;
    struct view *view;
    size_t size;
    void *address;
    int last_error = errno;

    if (!section) {
        errno = ERROR_INVALID_HANDLE;
        return NULL;
    }
    size = bytes ? bytes : section->size - offset_low;
    address = mmap(NULL, size, PROT_READ | PROT_WRITE, MAP_SHARED, section->fd, offset_low);
    if (address == MAP_FAILED)
        return NULL;
    view = malloc(sizeof *view);
    view->address = address;
    view->size = size;
    pthread_mutex_lock(&views_lock);
    view->next = views;
    views = view;
    pthread_mutex_unlock(&views_lock);
    /* Success leaves the last error as it was. */
    errno = last_error;
    return address;
}

int32_t UnmapViewOfFile(void *address)
{
    struct view **link, *view;

    pthread_mutex_lock(&views_lock);
    for (link = &views; (view = *link); link = &view->next)
        if (view->address == address) {
            *link = view->next;
            break;
        }
    pthread_mutex_unlock(&views_lock);
    if (!view)
        return 0;
    munmap(view->address, view->size);
    free(view);
    return 1;
}

int32_t CloseHandle(void *handle)
{
    struct section *section = handle;

    if (!section)
        return 0;
    close(section->fd);
    if (section->name) {
        shm_unlink(section->name);
        free(section->name);
    }
    free(section);
    return 1;
}
