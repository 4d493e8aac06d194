/*
 * STAND-IN for FTDI's D2XX library (libftd2xx.so), with one TTR unit (type GP1) attached.
 * There is no USB hardware on this machine: this library answers the FT_* functions that
 * D2xxDriver calls, and behind them plays the unit. It decodes each host frame the way sdcomm
 * encodes it and queues the unit's reply frame for FT_Read. The unit keeps its FRAM, DataFlash,
 * FTDI user area and settings for the life of the process; when FTD2XX_STUB_IMAGE names a file,
 * they are read from it when a handle is opened and written back when it is closed (the file
 * starts with the 8 KiB FRAM, then the 4096 flash pages). Layouts: shared/unit-protocol.md.
 *
 * Build: gcc -shared -fPIC -O2 -o libftd2xx.so ftd2xx.c -lm
 */
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef uint32_t DWORD;
typedef uint32_t FT_STATUS;
typedef void *FT_HANDLE;

enum { FT_OK = 0, FT_INVALID_HANDLE = 1, FT_DEVICE_NOT_FOUND = 2, FT_DEVICE_NOT_OPENED = 3, FT_INVALID_PARAMETER = 6 };

#define DEVICE_ID 0x04025358u /* VID 0403, PID 5358: a GP1 */
#define LOCATION_ID 0x1011u
#define FT_DEVICE_232R 5u
#define SERIAL "TTR00042"
#define DESCRIPTION "TTR GP1 USB"
#define FACTORY_DATE "06/01/2026 08:00:00"

#define FRAM_SIZE 8192
#define PAGE 264
#define PAGES 4096
#define DATA_PAGE0 256   /* flash data ring starts here; pages 0-18 hold the calibration */
#define CAL_PAGES 19
#define CAL_LEN 4839
#define UA_SIZE 64
#define BUF 512          /* sample buffer */
#define MAX_RECORDS 51   /* (264 - 6) / 5: the most samples one stream reply holds */

enum { IDLE = 0, ARMED = 1, PROCESSING = 3 };

/* What the unit keeps, and what the image file holds. */
static struct unit {
    uint8_t fram[FRAM_SIZE];
    uint8_t flash[PAGES][PAGE];
    uint8_t ua[UA_SIZE];
    uint8_t fram_sr, flash_protect, sector_protection, locked;
    uint8_t range, filter[6], filter_enable, asleep, streaming, simulate, simulate_temp;
    uint8_t button, pressed, single_step;
    int16_t temp;
} u, loaded;

static int made, opened, handle_token;
#define HANDLE ((FT_HANDLE)&handle_token)
static DWORD read_timeout = 1000;

static uint8_t rx[70000];         /* host frame being decoded */
static int rxn, in_frame, stuffed;
static uint8_t tx[200000];        /* reply bytes waiting for FT_Read */
static int txhead, txn;
static uint8_t out[70000];        /* reply payload */

static uint16_t buffer[BUF][3], queue[BUF][3], newest[3];
static int head, tail, count, missed, queued;
static double last_tick;

static const uint16_t crc_table[16] = {
    0x0000, 0xCC01, 0xD801, 0x1400, 0xF001, 0x3C00, 0x2800, 0xE401,
    0xA001, 0x6C00, 0x7800, 0xB401, 0x5000, 0x9C01, 0x8801, 0x4400 };

static uint16_t crc16(const uint8_t *d, int n)
{
    uint16_t crc = 0, t;
    for (int i = 0; i < n; i++) {
        t = crc_table[crc & 0xF]; crc = (crc >> 4) & 0xFFF; crc ^= t ^ crc_table[d[i] & 0xF];
        t = crc_table[crc & 0xF]; crc = (crc >> 4) & 0xFFF; crc ^= t ^ crc_table[d[i] >> 4];
    }
    return crc;
}

static unsigned get16(const uint8_t *p) { return (p[0] << 8) | p[1]; }
static void put16(uint8_t *p, unsigned v) { p[0] = v >> 8; p[1] = v; }

/* A stored block: CRC of the bytes after it, big-endian, in its first two bytes. */
static int block_ok(const uint8_t *b, int n) { return crc16(b + 2, n - 2) == get16(b); }
static void seal(uint8_t *b, int n) { put16(b, crc16(b + 2, n - 2)); }

static uint8_t *cal(void) { return u.flash[0]; }
static int cal_ok(void) { return block_ok(cal(), CAL_LEN); }

static double now(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec + t.tv_nsec / 1e9;
}

static void factory(void)
{
    static const int slope[4] = { 1365, 1024, 512, 341 }; /* counts per g of ranges 1.5, 2, 4, 6 g */
    uint8_t *caps = u.fram + 0x1900, *info = u.fram + 0x1800, *c = cal();

    memset(&u, 0, sizeof u);
    memset(u.flash, 0xFF, sizeof u.flash);
    caps[2] = 0; caps[3] = 1; seal(caps, 4);             /* MMA7260, AT45DB081D */
    put16(caps + 6, 100); seal(caps + 4, 4);             /* 100 Hz */
    strcpy((char *)info + 2, SERIAL);
    strcpy((char *)info + 34, FACTORY_DATE);
    info[66] = 1; seal(info, 67);
    put16(info + 69, 1); seal(info + 67, 4);
    memset(c, 0, CAL_LEN);
    put16(c + 2, 250); put16(c + 4, 2000);
    for (int set = 0; set < 4; set++)
        for (int axis = 0; axis < 3; axis++)
            for (int t = 0; t < 100; t++) {
                put16(c + 6 + ((set * 6 + axis * 2) * 100 + t) * 2, 2048);
                put16(c + 6 + ((set * 6 + axis * 2 + 1) * 100 + t) * 2, slope[set]);
            }
    strcpy((char *)c + 4806, FACTORY_DATE);
    seal(c, CAL_LEN);
    u.flash_protect = 1;
    u.asleep = 1;
    u.temp = 25 * 128;
    made = 1;
}

static int16_t temperature(void) { return u.simulate_temp ? u.temp : 25 * 128; }

/* The calibration entry in use: table set by range, entry by temperature as the library looks it up. */
static void slope_offset(int axis, double *slope, double *offset)
{
    int set = (u.range >= 1 && u.range <= 3) ? u.range : 0;
    int t = (int)lround(temperature() / 128.0) + 20;
    const uint8_t *table = cal() + 6 + (set * 6 + axis * 2) * 200;
    if (t < 0) t = 0;
    if (t > 99) t = 99;
    *offset = (int16_t)get16(table + t * 2);
    *slope = (int16_t)get16(table + 200 + t * 2) * (axis < 2 ? -1 : 1);
}

static double to_g(int axis, uint16_t counts)
{
    double slope, offset;
    slope_offset(axis, &slope, &offset);
    return slope ? (counts - offset) / slope : 0;
}

/* A unit lying still: 0, 0 and 1 g. */
static void at_rest(uint16_t *s)
{
    for (int axis = 0; axis < 3; axis++) {
        double slope, offset, c;
        slope_offset(axis, &slope, &offset);
        c = round((axis == 2 ? slope : 0) + offset);
        s[axis] = c < 0 ? 0 : c > 4095 ? 4095 : c;
    }
}

/* Samples at the caps' rate into the buffer while streaming and awake. */
static void sample(void)
{
    const uint8_t *caps = u.fram + 0x1900;
    double rate = block_ok(caps + 4, 4) && get16(caps + 6) ? get16(caps + 6) : 100;
    double t = now();
    long n;

    if (!u.streaming || u.asleep) { last_tick = t; return; }
    n = (long)((t - last_tick) * rate);
    last_tick += n / rate;
    if (!u.simulate && n > BUF) { missed += n - BUF; n = BUF; }
    while (n-- > 0) {
        if (u.simulate) {
            if (!queued) break;
            memcpy(newest, queue[0], sizeof newest);
            memmove(queue, queue[1], --queued * sizeof queue[0]);
        } else
            at_rest(newest);
        if (count == BUF) { missed++; continue; }
        memcpy(buffer[head], newest, sizeof newest);
        head = (head + 1) % BUF;
        count++;
    }
}

static void purge_samples(void) { head = tail = count = missed = 0; }

static uint8_t *monitor_info(void)
{
    uint8_t *a = u.fram + 0x500, *b = u.fram + 0x512;
    int va = block_ok(a, 18), vb = block_ok(b, 18);
    if (va && vb) {
        if (a[2] == 0 && b[2] == 255) return a;
        if (a[2] == 255 && b[2] == 0) return b;
        return a[2] > b[2] ? a : b;
    }
    return va ? a : vb ? b : NULL;
}

static int state(void) { uint8_t *m = monitor_info(); return m ? m[3] : IDLE; }

/* Writes the monitor info with a new state into both copies. */
static void set_state(int s, int fresh)
{
    uint8_t mi[18] = { 0 }, *m = monitor_info();
    if (m && !fresh) memcpy(mi, m, 18);
    mi[3] = s;
    seal(mi, 18);
    memcpy(u.fram + 0x500, mi, 18);
    memcpy(u.fram + 0x512, mi, 18);
}

static int data_erased(void)
{
    for (int p = DATA_PAGE0; p < PAGES; p++)
        for (int i = 0; i < PAGE; i++)
            if (u.flash[p][i] != 0xFF) return 0;
    return 1;
}

/* "MM/dd/yyyy HH:mm:ss", as the library writes and parses it. */
static int date_ok(const uint8_t *p)
{
    static const int days[12] = { 31, 29, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
    int mo, d, y, h, mi, s, n = 0;
    if (sscanf((const char *)p, "%2d/%2d/%4d %2d:%2d:%2d%n", &mo, &d, &y, &h, &mi, &s, &n) != 6 || n != 19 || p[19])
        return 0;
    if (mo < 1 || mo > 12 || d < 1 || d > days[mo - 1] || h > 23 || mi > 59 || s > 59) return 0;
    return !(mo == 2 && d == 29 && (y % 4 || (y % 100 == 0 && y % 400)));
}

static void erase_data(void)
{
    memset(u.flash[DATA_PAGE0], 0xFF, (PAGES - DATA_PAGE0) * PAGE);
    memset(u.fram + 0x400, 0, 0x500);   /* init time, time stamp, monitor info, page buffers */
}

static void erase_flash(int all)
{
    for (int p = all ? 0 : DATA_PAGE0; p < PAGES; p++)
        if (p >= CAL_PAGES || !u.flash_protect) memset(u.flash[p], 0xFF, PAGE);
}

static void push(uint8_t b)
{
    if (b >= 0xF0) { tx[txn++] = 0xF3; tx[txn++] = b & 0x0F; }
    else tx[txn++] = b;
}

static void reply(uint8_t fn, int n)
{
    uint8_t hdr[3] = { fn, n >> 8, n };
    uint16_t sum = 0;
    if (txhead == txn) txhead = txn = 0;
    if (txn + 2 * n + 16 > (int)sizeof tx) return;
    tx[txn++] = 0xF4;
    for (int i = 0; i < 3; i++) { sum += hdr[i]; push(hdr[i]); }
    for (int i = 0; i < n; i++) { sum += out[i]; push(out[i]); }
    push(sum >> 8);
    push(sum & 0xFF);
    tx[txn++] = 0xF2;
}

static int measurement_length(int meas)
{
    static const int len[17] = { 0, 14, 18, 18, 18, 13, 12, 3, 28, 0, 0, 0, 12, 16, 200, 200, 200 };
    return meas < 17 ? len[meas] : 0;
}

/* Runs one command and queues its reply. */
static void command(uint8_t fn, const uint8_t *p, int n)
{
    int r = 0;
    unsigned a = n >= 2 ? get16(p) : 0, c = n >= 4 ? get16(p + 2) : 0;
    uint8_t *m = monitor_info();

    if (u.locked && fn != 1 && fn != 2 && fn != 4 && fn != 6 && fn != 0x33) { reply(5, 0); return; }
    memset(out, 0, 64);
    sample();
    switch (fn) {
    case 0x01: memcpy(out, p, n); r = n; break;                                   /* ping */
    case 0x02: out[1] = 1; out[2] = 1; out[7] = 2; strcpy((char *)out + 8, SERIAL); r = 40; break;
    case 0x04: break;                                                              /* announce */
    case 0x06: out[0] = 1; out[1] = 0; r = 2; break;                               /* protocol */
    case 0x10: put16(out, 4000); out[2] = 12; out[3] = 7; r = 4; break;            /* TBR */
    case 0x11: put16(out, 1234); r = 2; break;                                     /* free RAM */
    case 0x12: break;                                                              /* LED */
    case 0x13: break;                     /* epoch record: the stand-in runs no epoch processing */
    case 0x14:                                                                     /* FRAM read */
    case 0x3C:                                                   /* memory read: the FRAM too */
        if (a + c <= FRAM_SIZE) { memcpy(out, u.fram + a, c); r = c; }
        break;
    case 0x15:                                                                     /* FRAM write */
        if (n >= 2 && a + n - 2 <= FRAM_SIZE) {
            if (u.fram_sr != 0x84) memcpy(u.fram + a, p + 2, n - 2);
            out[0] = memcmp(u.fram + a, p + 2, n - 2) == 0;
        }
        r = 1;
        break;
    case 0x16: memset(u.fram + (p[0] ? 0 : 0x400), 0, p[0] ? FRAM_SIZE : 0x500); break;
    case 0x17: {                                                                   /* flash read */
        uint32_t addr = ((uint32_t)a << 16) | c;
        unsigned len = get16(p + 4);
        if (addr + len <= sizeof u.flash) { memcpy(out, u.flash[0] + addr, len); r = len; }
        break;
    }
    case 0x18:                                                                     /* flash write */
        if (a < PAGES && n - 2 <= PAGE && !(a < CAL_PAGES && u.flash_protect)) {
            memcpy(u.flash[a], p + 2, n - 2);
            out[0] = 1;
        }
        r = 1;
        break;
    case 0x19: erase_flash(p[0]); break;
    case 0x1A: put16(out, temperature()); r = 2; break;
    case 0x1C: put16(out, missed); put16(out + 2, count); put16(out + 4, head); put16(out + 6, tail); r = 8; break;
    case 0x1D: put16(out, 3958); r = 2; break;                                     /* 2.9 V */
    case 0x1E: if ((out[0] = cal_ok())) u.range = p[0]; r = 1; break;
    case 0x1F: purge_samples(); break;
    case 0x20:                                                                     /* monitor enable */
        if (!p[0]) set_state(IDLE, 0);
        else if (!cal_ok()) out[0] = 1;
        else if (!block_ok(u.fram, 431)) out[0] = 2;
        else if (!block_ok(u.fram + 0x1800, 67)) out[0] = 3;
        else if (!data_erased()) out[0] = 4;
        else if (!date_ok(p + 1)) out[0] = 5;
        else {
            memcpy(u.fram + 0x402, p + 1, 96); seal(u.fram + 0x400, 98);
            memset(u.fram + 0x480, 0, 8); u.fram[0x486] = p[97]; u.fram[0x487] = p[98]; seal(u.fram + 0x480, 8);
            set_state(ARMED, 1);
        }
        r = 1;
        break;
    case 0x22: {                                                                   /* check CRC */
        static const int blocks[10][2] = { { 0x1800, 67 }, { 0, 431 }, { 0x480, 8 }, { 0x500, 18 }, { 0x512, 18 },
                                           { 0x900, 19 }, { 0x1900, 4 }, { 0x400, 98 }, { 0x1843, 4 }, { 0x1904, 4 } };
        out[0] = cal_ok();
        for (int i = 0; i < 10; i++) out[i + 1] = block_ok(u.fram + blocks[i][0], blocks[i][1]);
        r = 11;
        break;
    }
    case 0x24: memcpy(u.filter, p, 6); break;
    case 0x26: memcpy(out, u.fram + 0x600 + (p[0] ? PAGE : 0), PAGE); r = PAGE; break;
    case 0x28: out[0] = 1; for (int i = 0; i < PAGE && a < PAGES; i++) if (u.flash[a][i] != 0xFF) out[0] = 0; r = 1; break;
    case 0x2A:                                                                     /* monitor status */
        memcpy(out, u.fram + 0x482, 4);
        out[5] = u.fram[15];
        memcpy(out + 6, u.fram + 16, 5);
        memcpy(out + 11, u.fram + 0x486, 2);
        if (m) { memcpy(out + 13, m + 10, 2); memcpy(out + 15, m + 14, 2); out[17] = m[2]; }
        r = 18;
        break;
    case 0x2B: out[0] = u.fram_sr; r = 1; break;
    case 0x2C: u.fram_sr = p[0]; break;
    case 0x2F: if (m) { memcpy(out, m + 8, 2); memcpy(out + 2, m + 4, 4); } r = 6; break;
    case 0x31: erase_data(); break;
    case 0x32: out[0] = state(); if (m) memcpy(out + 1, m + 10, 8); r = 9; break;
    case 0x33: {                                                                   /* password */
        const uint8_t *pw = u.fram + 0x900;
        if (p[0] == 1) {
            if (memcmp(p + 1, pw + 3, 16) == 0) u.locked = 0;
            else out[0] = 1;
        } else {
            if (p[0] == 2 && block_ok(pw, 19) && pw[2]) u.locked = 1;
            out[0] = u.locked;
        }
        r = 1;
        break;
    }
    case 0x34: if (state() == ARMED) set_state(PROCESSING, 0); break;
    case 0x35: u.flash_protect = p[0]; break;
    case 0x37: out[0] = !u.button; r = 1; break;
    case 0x38: u.asleep = p[0]; out[0] = u.asleep; r = 1; break;
    case 0x39: {                                                                   /* stream samples */
        int k = count < MAX_RECORDS ? count : MAX_RECORDS;
        missed += count - k;
        out[0] = k;
        put16(out + 1, missed > 0xFFFF ? 0xFFFF : missed);
        put16(out + 3, temperature());
        out[5] = u.range;
        for (int i = 0; i < k; i++, tail = (tail + 1) % BUF) {
            uint16_t *s = buffer[tail];
            uint8_t *rec = out + 6 + i * 5;
            rec[0] = s[0] >> 4; rec[1] = (s[0] << 4) | (s[1] >> 8); rec[2] = s[1];
            rec[3] = s[2] >> 4; rec[4] = s[2] << 4;
        }
        tail = head;
        count = missed = 0;
        r = 6 + k * 5;
        break;
    }
    case 0x3A: out[0] = u.range; r = 1; break;
    case 0x3B: put16(out, 0x5A3C); out[2] = 1; r = 3; break;                       /* code CRC */
    case 0x3D: for (int i = 0; i < 3; i++) put16(out + i * 2, 0x3FDC + lround(to_g(i, newest[i]) * 1000)); r = 6; break;
    case 0x3E: u.filter_enable = p[0]; break;
    case 0x3F: out[0] = u.filter_enable; r = 1; break;
    case 0x40: u.streaming = p[0]; last_tick = now(); out[0] = 0; r = 1; break;
    case 0x41: u.simulate = p[0]; break;
    case 0x42: out[0] = u.simulate; r = 1; break;
    case 0x43:                                                                     /* simulate samples */
        for (int i = 0; i + 6 <= n && queued < BUF; i += 6, queued++, out[0]++)
            for (int j = 0; j < 3; j++) queue[queued][j] = get16(p + i + j * 2);
        r = 1;
        break;
    case 0x44: u.simulate_temp = p[0]; u.temp = (int16_t)get16(p + 1); break;
    case 0x45: out[0] = u.simulate_temp; put16(out + 1, u.temp); r = 3; break;
    case 0x46: {                                                                   /* front end */
        double g[3], v = 0;
        for (int i = 0; i < 3; i++) {
            g[i] = to_g(i, newest[i]);
            v += g[i] * g[i];
            put16(out + i * 2, newest[i]);
            put16(out + 6 + i * 2, newest[i]);
            put16(out + 12 + i * 2, (uint16_t)lround(g[i] * 1000));
        }
        put16(out + 18, (uint16_t)lround(sqrt(v) * 1000));
        r = 20;
        break;
    }
    case 0x47:                                                                     /* measurement data */
        r = measurement_length(p[0]);
        memset(out, 0, r);
        if (p[0] == 12)
            for (int i = 0; i < 3; i++) {
                double slope, offset;
                slope_offset(i, &slope, &offset);
                put16(out + i * 2, (uint16_t)lround(offset));
                put16(out + 6 + i * 2, (uint16_t)lround(i < 2 ? -slope : slope));
            }
        break;
    case 0x48: u.single_step = p[0]; break;
    case 0x49: out[0] = u.single_step; r = 1; break;
    case 0x4A: break;                                                              /* reset epoch */
    case 0x4B: u.button = p[0]; if (p[0]) u.pressed = 1; break;
    case 0x4C: out[0] = u.pressed; if (p[0]) u.pressed = 0; r = 1; break;
    case 0x4D: out[0] = cal_ok() ? 0 : 1; r = 1; break;                            /* flash test */
    case 0x4E: out[0] = p[0]; r = 1; break;                                        /* SPI test */
    case 0x4F:                                                                     /* sector protection */
        if (p[0]) u.sector_protection = 1;
        out[0] = u.sector_protection ? 0 : 2;
        r = 1;
        break;
    }
    reply(fn, r);
}

/* Host bytes: F1, stuffed function, length, payload and 16-bit sum, F2. A bad frame gets no reply. */
static void receive(uint8_t b)
{
    if (b == 0xF1) { in_frame = 1; rxn = 0; stuffed = 0; return; }
    if (!in_frame) return;
    if (b == 0xF2) {
        uint16_t sum = 0;
        in_frame = 0;
        if (stuffed || rxn < 5) return;
        for (int i = 0; i < rxn - 2; i++) sum += rx[i];
        if (sum == get16(rx + rxn - 2) && (int)get16(rx + 1) == rxn - 5) command(rx[0], rx + 3, rxn - 5);
        return;
    }
    if (b == 0xF3 && !stuffed) { stuffed = 1; return; }
    if (b >= 0xF0 || rxn == (int)sizeof rx) { in_frame = 0; return; }
    rx[rxn++] = stuffed ? (b | 0xF0) : b;
    stuffed = 0;
}

static void copy_string(char *dst, const char *src, int size)
{
    if (dst) { strncpy(dst, src, size - 1); dst[size - 1] = 0; }
}

#define CHECK_HANDLE(h) do { if ((h) != HANDLE || !opened) return FT_INVALID_HANDLE; } while (0)

FT_STATUS FT_CreateDeviceInfoList(DWORD *numdevs) { *numdevs = 1; return FT_OK; }

FT_STATUS FT_GetDeviceInfoDetail(DWORD index, DWORD *flags, DWORD *type, DWORD *id, DWORD *locid,
                                 char *serial, char *description, FT_HANDLE *handle)
{
    if (index != 0) return FT_DEVICE_NOT_FOUND;
    *flags = opened ? 1 : 0;
    *type = FT_DEVICE_232R;
    *id = DEVICE_ID;
    *locid = LOCATION_ID;
    copy_string(serial, SERIAL, 16);
    copy_string(description, DESCRIPTION, 64);
    *handle = opened ? HANDLE : NULL;
    return FT_OK;
}

FT_STATUS FT_Open(int index, FT_HANDLE *handle)
{
    const char *image = getenv("FTD2XX_STUB_IMAGE");
    FILE *f;

    if (index != 0) return FT_DEVICE_NOT_FOUND;
    if (opened) return FT_DEVICE_NOT_OPENED;
    if (!made) factory();
    if (image && (f = fopen(image, "rb"))) {
        if (fread(&loaded, sizeof loaded, 1, f) == 1) u = loaded;
        fclose(f);
    }
    opened = 1;
    txhead = txn = in_frame = 0;
    purge_samples();
    at_rest(newest);
    last_tick = now();
    *handle = HANDLE;
    return FT_OK;
}

FT_STATUS FT_Close(FT_HANDLE h)
{
    const char *image = getenv("FTD2XX_STUB_IMAGE");
    FILE *f;

    CHECK_HANDLE(h);
    if (image && (f = fopen(image, "wb"))) {
        fwrite(&u, sizeof u, 1, f);
        fclose(f);
    }
    opened = 0;
    return FT_OK;
}

FT_STATUS FT_GetDeviceInfo(FT_HANDLE h, DWORD *type, DWORD *id, char *serial, char *description, void *dummy)
{
    CHECK_HANDLE(h);
    *type = FT_DEVICE_232R;
    *id = DEVICE_ID;
    copy_string(serial, SERIAL, 16);
    copy_string(description, DESCRIPTION, 64);
    return FT_OK;
}

FT_STATUS FT_ResetDevice(FT_HANDLE h) { CHECK_HANDLE(h); return FT_OK; }
FT_STATUS FT_SetBaudRate(FT_HANDLE h, DWORD baud) { CHECK_HANDLE(h); return FT_OK; }
FT_STATUS FT_SetDataCharacteristics(FT_HANDLE h, uint8_t bits, uint8_t stop, uint8_t parity) { CHECK_HANDLE(h); return FT_OK; }
FT_STATUS FT_SetFlowControl(FT_HANDLE h, uint16_t flow, uint8_t xon, uint8_t xoff) { CHECK_HANDLE(h); return FT_OK; }
FT_STATUS FT_SetChars(FT_HANDLE h, uint8_t ev, uint8_t ev_on, uint8_t err, uint8_t err_on) { CHECK_HANDLE(h); return FT_OK; }
FT_STATUS FT_SetLatencyTimer(FT_HANDLE h, uint8_t ms) { CHECK_HANDLE(h); return FT_OK; }
FT_STATUS FT_SetUSBParameters(FT_HANDLE h, DWORD in, DWORD out_) { CHECK_HANDLE(h); return FT_OK; }
FT_STATUS FT_SetBitMode(FT_HANDLE h, uint8_t mask, uint8_t mode) { CHECK_HANDLE(h); return FT_OK; }

FT_STATUS FT_SetTimeouts(FT_HANDLE h, DWORD read, DWORD write)
{
    CHECK_HANDLE(h);
    read_timeout = read;
    return FT_OK;
}

FT_STATUS FT_Purge(FT_HANDLE h, DWORD mask)
{
    CHECK_HANDLE(h);
    if (mask & 1) txhead = txn = 0;
    if (mask & 2) in_frame = 0;
    return FT_OK;
}

FT_STATUS FT_GetQueueStatus(FT_HANDLE h, DWORD *n)
{
    CHECK_HANDLE(h);
    *n = txn - txhead;
    return FT_OK;
}

/* With nothing queued the read waits out the read timeout, as the driver does, and returns 0 bytes. */
FT_STATUS FT_Read(FT_HANDLE h, uint8_t *data, DWORD want, DWORD *got)
{
    struct timespec wait = { read_timeout / 1000, (read_timeout % 1000) * 1000000L };
    CHECK_HANDLE(h);
    if (txhead == txn) nanosleep(&wait, NULL);
    *got = (DWORD)(txn - txhead) < want ? (DWORD)(txn - txhead) : want;
    memcpy(data, tx + txhead, *got);
    txhead += *got;
    return FT_OK;
}

FT_STATUS FT_Write(FT_HANDLE h, const uint8_t *data, DWORD n, DWORD *written)
{
    CHECK_HANDLE(h);
    for (DWORD i = 0; i < n; i++) receive(data[i]);
    *written = n;
    return FT_OK;
}

FT_STATUS FT_EE_UASize(FT_HANDLE h, DWORD *size) { CHECK_HANDLE(h); *size = UA_SIZE; return FT_OK; }

FT_STATUS FT_EE_UARead(FT_HANDLE h, uint8_t *data, DWORD len, DWORD *got)
{
    CHECK_HANDLE(h);
    if (len > UA_SIZE) return FT_INVALID_PARAMETER;
    memcpy(data, u.ua, len);
    *got = len;
    return FT_OK;
}

FT_STATUS FT_EE_UAWrite(FT_HANDLE h, const uint8_t *data, DWORD len)
{
    CHECK_HANDLE(h);
    if (len > UA_SIZE) return FT_INVALID_PARAMETER;
    memcpy(u.ua, data, len);
    return FT_OK;
}

FT_STATUS FT_GetDriverVersion(FT_HANDLE h, DWORD *version) { CHECK_HANDLE(h); *version = 0x0002010C; return FT_OK; }
FT_STATUS FT_GetLibraryVersion(DWORD *version) { *version = 0x00010426; return FT_OK; }
