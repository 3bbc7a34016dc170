/* Stand-in for the printer port driver and the printer. Each port is a text file of its name in the
   folder $FPP_PORTS, read afresh by each GetDeviceStatus. The printer takes and gives back at most four
   bytes a call, and answers what it is sent with the same bytes, kept per open handle until read. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { char pin_info_valid, ink_level_valid, black_pin, color_pin, photo_pin; int status;
                 char alignment_needed, confused; unsigned char ink_level; } PenStatus;
typedef struct { char status_valid, lid_open, formfeed_needed; int io_status, status; PenStatus pen0, pen1;
                 int numbers[20]; /* percent (7), drop level (6), drop count (7) */ } Status;
typedef struct { char name[8][16]; } ALL_PORT;
typedef struct { FILE *file; unsigned char kept[64]; unsigned count; } Device;

#define MIN(a, b) ((a) < (b) ? (a) : (b))
#define PEN " %hhd %hhd %hhd %hhd %hhd %d %hhd %hhd %hhu"
#define FIELDS(p) &p.pin_info_valid, &p.ink_level_valid, &p.black_pin, &p.color_pin, &p.photo_pin, &p.status, \
                  &p.alignment_needed, &p.confused, &p.ink_level

int EnumDevicePorts(ALL_PORT *ports) {
    strcpy(ports->name[0], "LPT1");
    strcpy(ports->name[1], "USB001");
    return 2;
}

int OpenDevice(Device **device, const char *name) {
    char path[4096];
    const char *folder = getenv("FPP_PORTS");
    snprintf(path, sizeof path, "%s/%s", folder ? folder : ".", name);
    FILE *file = fopen(path, "r");
    if (!file) return 0;
    *device = calloc(1, sizeof **device);
    (*device)->file = file;
    return 1;
}

unsigned GetDeviceStatus(Device *d, Status *s) {
    rewind(d->file);
    int ok = fscanf(d->file, "printer %hhd %hhd %hhd %d %d pen0" PEN " pen1" PEN, &s->status_valid, &s->lid_open,
                    &s->formfeed_needed, &s->io_status, &s->status, FIELDS(s->pen0), FIELDS(s->pen1)) == 23;
    for (int i = 0; ok && i < 20; i++)
        ok = fscanf(d->file, i == 0 ? " percent %d" : i == 7 ? " droplevel %d" : i == 13 ? " dropcount %d" : "%d",
                    &s->numbers[i]) == 1;
    return !ok;
}

int WriteDevice(Device *d, const unsigned char *data, unsigned size, unsigned *done) {
    *done = MIN(MIN(size, 4), sizeof d->kept - d->count);
    memcpy(d->kept + d->count, data, *done);
    d->count += *done;
    return 1;
}

int ReadDevice(Device *d, unsigned char *data, unsigned size, unsigned *done) {
    *done = MIN(MIN(size, 4), d->count);
    memcpy(data, d->kept, *done);
    memmove(d->kept, d->kept + *done, d->count -= *done);
    return 1;
}

void CloseDevice(Device *d) {
    fclose(d->file);
    free(d);
}
