/* Stand-in for Windows' kernel32: the three calls the library makes. */
#include <stdlib.h>
#include <unistd.h>

void Sleep(unsigned ms) { usleep(ms * 1000u); }

void *GlobalAlloc(unsigned flags, unsigned size) { return flags & 0x40 ? calloc(1, size) : malloc(size); }

void *GlobalFree(void *block) { free(block); return NULL; }
