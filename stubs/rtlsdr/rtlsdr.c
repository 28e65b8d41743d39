/*
 * Stand-in for an RTL-SDR stick and its driver library (librtlsdr), for machines without the
 * device. It has exactly the functions Real Sonde imports and reports one stick. read_sync
 * returns unsigned 8-bit I/Q read from the file or FIFO named by RTLSDR_STANDIN_IQ (a recording
 * made at the set sample rate, e.g. by the sonde stand-in), paced in real time and shifted by
 * RTLSDR_STANDIN_CENTER_HZ minus the centre frequency the program set, so tuning away from the
 * sonde loses it as it would on air. With no file, or past its end, it returns noise around 127.5.
 * The recording stays open across close/open while its name is unchanged, like a transmission
 * that goes on while the program retunes.
 */
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef struct {
    uint32_t rate;
    uint32_t center;
    double phase;
    double started;
    uint64_t delivered;
} rtlsdr_dev_t;

static FILE *recording;
static char recording_name[4096];

static double now_seconds(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec / 1e9;
}

static unsigned char noise(void)
{
    return (unsigned char)(127 + (rand() % 3) - (rand() % 3) + (rand() & 1));
}

uint32_t rtlsdr_get_device_count(void) { return 1; }

const char *rtlsdr_get_device_name(uint32_t index) { return index == 0 ? "RTL-SDR stand-in (recording)" : NULL; }

int rtlsdr_open(rtlsdr_dev_t **dev, uint32_t index)
{
    if (index != 0) return -1;
    const char *name = getenv("RTLSDR_STANDIN_IQ");
    if (name == NULL) name = "";
    if (strcmp(name, recording_name) != 0) {
        if (recording) fclose(recording);
        recording = *name ? fopen(name, "rb") : NULL;
        snprintf(recording_name, sizeof recording_name, "%s", name);
    }
    *dev = calloc(1, sizeof(rtlsdr_dev_t));
    return *dev ? 0 : -1;
}

int rtlsdr_close(rtlsdr_dev_t *dev) { free(dev); return 0; }
int rtlsdr_set_center_freq(rtlsdr_dev_t *dev, uint32_t freq) { dev->center = freq; return 0; }
int rtlsdr_set_sample_rate(rtlsdr_dev_t *dev, uint32_t rate) { dev->rate = rate; return rate ? 0 : -1; }
int rtlsdr_set_freq_correction(rtlsdr_dev_t *dev, int ppm) { return 0; }
int rtlsdr_set_tuner_gain_mode(rtlsdr_dev_t *dev, int manual) { return 0; }
int rtlsdr_set_tuner_gain(rtlsdr_dev_t *dev, int gain) { return 0; }

int rtlsdr_reset_buffer(rtlsdr_dev_t *dev)
{
    dev->started = now_seconds();
    dev->delivered = 0;
    return 0;
}

int rtlsdr_read_sync(rtlsdr_dev_t *dev, void *buf, int len, int *n_read)
{
    unsigned char *out = buf;
    int pairs = len / 2;
    if (dev->rate == 0) return -1;
    /* Real time: wait until the stick would have sampled this block. */
    double due = dev->started + (double)(dev->delivered + pairs) / dev->rate;
    double wait = due - now_seconds();
    if (wait > 0) {
        struct timespec ts = { (time_t)wait, (long)((wait - (time_t)wait) * 1e9) };
        nanosleep(&ts, NULL);
    }
    const char *center_text = getenv("RTLSDR_STANDIN_CENTER_HZ");
    double shift = center_text ? atof(center_text) - dev->center : 0.0;
    double step = 2.0 * M_PI * shift / dev->rate;
    int got = recording ? (int)fread(out, 2, pairs, recording) : 0;
    for (int i = 0; i < got; i++) {
        double re = out[2 * i] - 127.5, im = out[2 * i + 1] - 127.5;
        if (shift != 0.0) {
            double c = cos(dev->phase), s = sin(dev->phase);
            double r = re * c - im * s;
            im = re * s + im * c;
            re = r;
            dev->phase = fmod(dev->phase + step, 2.0 * M_PI);
        }
        out[2 * i] = (unsigned char)lrint(fmin(255.0, fmax(0.0, re + 127.5)));
        out[2 * i + 1] = (unsigned char)lrint(fmin(255.0, fmax(0.0, im + 127.5)));
    }
    for (int i = 2 * got; i < 2 * pairs; i++) out[i] = noise();
    dev->delivered += pairs;
    *n_read = 2 * pairs;
    return 0;
}
