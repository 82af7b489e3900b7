/*
 * Stand-in for Windows' audio compression manager (msacm32.dll), which these machines lack.
 * It holds the functions NAudio 1.10 calls on the way through WaveFormatConversionStream and
 * Mp3FileReader (AcmMp3FrameDecompressor): acmFormatSuggest, acmStreamOpen, acmStreamSize,
 * acmStreamPrepareHeader, acmStreamConvert, acmStreamUnprepareHeader and acmStreamClose.
 * PCM/IEEE-float conversion (sample rate by linear interpolation, channel count, bit depth) is
 * done here; MPEG audio (WAVE_FORMAT_MPEGLAYER3) is decoded by libmpg123.
 *
 * Build: gcc -shared -fPIC -O2 -o libmsacm32.so msacm32.c -lmpg123 (ResBuildLite.csproj does this
 * off Windows and copies it beside NAudio.dll, whose NAudio.dll.config maps msacm32.dll to it).
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <math.h>
#include <mpg123.h>

#define MMSYSERR_NOERROR     0
#define MMSYSERR_ERROR       1
#define MMSYSERR_INVALHANDLE 5
#define MMSYSERR_NOMEM       7
#define MMSYSERR_INVALPARAM  11
#define ACMERR_NOTPOSSIBLE   512
#define ACMERR_UNPREPARED    514

#define WAVE_FORMAT_PCM         0x0001
#define WAVE_FORMAT_IEEE_FLOAT  0x0003
#define WAVE_FORMAT_MPEGLAYER3  0x0055
#define WAVE_FORMAT_EXTENSIBLE  0xFFFE

#define ACM_STREAMOPENF_QUERY        0x00000001
#define ACM_STREAMSIZEF_DESTINATION  0x00000001
#define ACM_STREAMCONVERTF_START     0x00000010
#define ACM_FORMATSUGGESTF_WFORMATTAG     0x00010000
#define ACM_FORMATSUGGESTF_NCHANNELS      0x00020000
#define ACM_FORMATSUGGESTF_NSAMPLESPERSEC 0x00040000
#define ACM_FORMATSUGGESTF_WBITSPERSAMPLE 0x00080000

#define STATUSF_DONE     0x00010000
#define STATUSF_PREPARED 0x00020000

#pragma pack(push, 1)
typedef struct {
    uint16_t wFormatTag;
    uint16_t nChannels;
    uint32_t nSamplesPerSec;
    uint32_t nAvgBytesPerSec;
    uint16_t nBlockAlign;
    uint16_t wBitsPerSample;
    uint16_t cbSize;
} WAVEFORMATEX;
#pragma pack(pop)

typedef struct {
    uint32_t cbStruct;
    uint32_t fdwStatus;
    uintptr_t dwUser;
    uint8_t *pbSrc;
    uint32_t cbSrcLength;
    uint32_t cbSrcLengthUsed;
    uintptr_t dwSrcUser;
    uint8_t *pbDst;
    uint32_t cbDstLength;
    uint32_t cbDstLengthUsed;
    uintptr_t dwDstUser;
} ACMSTREAMHEADER;

typedef struct {
    int tag, channels, rate, bits, align, avg;
} fmt_t;

typedef struct {
    fmt_t src, dst;
    mpg123_handle *mh;
    double t;          /* next output position, in input frames after the last kept one */
    float *prev;       /* last input frame of the previous call (dst channel layout) */
} stream_t;

static int read_format(const WAVEFORMATEX *w, fmt_t *f)
{
    if (w == NULL || w->nChannels == 0 || w->nSamplesPerSec == 0)
        return 0;
    f->tag = w->wFormatTag;
    if (f->tag == WAVE_FORMAT_EXTENSIBLE && w->cbSize >= 22)
        f->tag = *(const uint16_t *)((const uint8_t *)w + 24); /* SubFormat GUID, first field */
    f->channels = w->nChannels;
    f->rate = (int)w->nSamplesPerSec;
    f->bits = w->wBitsPerSample;
    f->align = w->nBlockAlign;
    f->avg = (int)w->nAvgBytesPerSec;
    if (f->tag == WAVE_FORMAT_PCM)
        return (f->bits == 8 || f->bits == 16 || f->bits == 24 || f->bits == 32) && f->align >= f->channels * f->bits / 8;
    if (f->tag == WAVE_FORMAT_IEEE_FLOAT)
        return f->bits == 32 && f->align >= f->channels * 4;
    return f->tag == WAVE_FORMAT_MPEGLAYER3;
}

int acmFormatSuggest(void *had, WAVEFORMATEX *src, WAVEFORMATEX *dst, uint32_t cbDst, uint32_t flags)
{
    fmt_t s;
    if (dst == NULL || cbDst < 16)
        return MMSYSERR_INVALPARAM;
    if (!read_format(src, &s))
        return ACMERR_NOTPOSSIBLE;
    uint16_t tag = (flags & ACM_FORMATSUGGESTF_WFORMATTAG) ? dst->wFormatTag : WAVE_FORMAT_PCM;
    uint16_t ch = (flags & ACM_FORMATSUGGESTF_NCHANNELS) ? dst->nChannels : (uint16_t)s.channels;
    uint32_t rate = (flags & ACM_FORMATSUGGESTF_NSAMPLESPERSEC) ? dst->nSamplesPerSec : (uint32_t)s.rate;
    uint16_t bits = (flags & ACM_FORMATSUGGESTF_WBITSPERSAMPLE) ? dst->wBitsPerSample
        : (tag == WAVE_FORMAT_IEEE_FLOAT ? 32 : 16);
    if (tag != WAVE_FORMAT_PCM && tag != WAVE_FORMAT_IEEE_FLOAT)
        return ACMERR_NOTPOSSIBLE;
    dst->wFormatTag = tag;
    dst->nChannels = ch;
    dst->nSamplesPerSec = rate;
    dst->wBitsPerSample = bits;
    dst->nBlockAlign = (uint16_t)(ch * bits / 8);
    dst->nAvgBytesPerSec = rate * dst->nBlockAlign;
    if (cbDst >= sizeof(WAVEFORMATEX))
        dst->cbSize = 0;
    return MMSYSERR_NOERROR;
}

static int open_decoder(stream_t *st)
{
    int err;
    if (st->mh == NULL)
    {
        mpg123_init();
        st->mh = mpg123_new(NULL, &err);
        if (st->mh == NULL)
            return 0;
        mpg123_param(st->mh, MPG123_FLAGS, MPG123_QUIET, 0);
    }
    else
    {
        mpg123_close(st->mh);
    }
    mpg123_format_none(st->mh);
    if (mpg123_format(st->mh, st->src.rate, st->src.channels == 1 ? MPG123_MONO : MPG123_STEREO,
                      MPG123_ENC_SIGNED_16) != MPG123_OK)
        return 0;
    return mpg123_open_feed(st->mh) == MPG123_OK;
}

int acmStreamOpen(void **phas, void *had, WAVEFORMATEX *pwfxSrc, WAVEFORMATEX *pwfxDst,
                  void *pwfltr, uintptr_t callback, uintptr_t instance, uint32_t flags)
{
    fmt_t s, d;
    if (!read_format(pwfxSrc, &s) || !read_format(pwfxDst, &d))
        return ACMERR_NOTPOSSIBLE;
    if (d.tag == WAVE_FORMAT_MPEGLAYER3 || s.align <= 0 || d.align <= 0 || d.avg <= 0)
        return ACMERR_NOTPOSSIBLE;
    if (s.tag == WAVE_FORMAT_MPEGLAYER3 && s.channels > 2)
        return ACMERR_NOTPOSSIBLE;
    if (flags & ACM_STREAMOPENF_QUERY)
        return MMSYSERR_NOERROR;
    if (phas == NULL)
        return MMSYSERR_INVALPARAM;
    stream_t *st = calloc(1, sizeof(stream_t));
    if (st == NULL)
        return MMSYSERR_NOMEM;
    st->src = s;
    st->dst = d;
    st->prev = calloc((size_t)d.channels, sizeof(float));
    if (st->prev == NULL || (s.tag == WAVE_FORMAT_MPEGLAYER3 && !open_decoder(st)))
    {
        if (st->mh) mpg123_delete(st->mh);
        free(st->prev);
        free(st);
        return ACMERR_NOTPOSSIBLE;
    }
    *phas = st;
    return MMSYSERR_NOERROR;
}

int acmStreamClose(void *has, uint32_t flags)
{
    stream_t *st = has;
    if (st == NULL)
        return MMSYSERR_INVALHANDLE;
    if (st->mh)
    {
        mpg123_close(st->mh);
        mpg123_delete(st->mh);
    }
    free(st->prev);
    free(st);
    return MMSYSERR_NOERROR;
}

/* Largest count of source frames (PCM) that `bytes` of source data can give in one call. */
static double source_frames(const fmt_t *s, double bytes)
{
    if (s->tag != WAVE_FORMAT_MPEGLAYER3)
        return floor(bytes / s->align);
    /* Smallest layer III frame: 32 kbit/s for MPEG-1, 8 kbit/s for MPEG-2/2.5. */
    int mpeg1 = s->rate >= 32000;
    double minFrame = floor((mpeg1 ? 144.0 * 32000 : 72.0 * 8000) / s->rate);
    double samples = mpeg1 ? 1152 : 576;
    return (floor(bytes / minFrame) + 2) * samples;
}

int acmStreamSize(void *has, uint32_t cbInput, uint32_t *pdwOutputBytes, uint32_t flags)
{
    stream_t *st = has;
    if (st == NULL)
        return MMSYSERR_INVALHANDLE;
    if (pdwOutputBytes == NULL)
        return MMSYSERR_INVALPARAM;
    double out;
    if (flags & ACM_STREAMSIZEF_DESTINATION)
    {
        if (st->src.tag == WAVE_FORMAT_MPEGLAYER3)
            out = ceil((double)cbInput / st->dst.avg * st->src.avg);
        else
            out = floor((double)cbInput / st->dst.align * st->src.rate / st->dst.rate) * st->src.align;
    }
    else
    {
        double frames = source_frames(&st->src, cbInput);
        out = (ceil(frames * st->dst.rate / st->src.rate) + 2) * st->dst.align;
    }
    if (out > 0x7fffffff)
        return ACMERR_NOTPOSSIBLE;
    *pdwOutputBytes = (uint32_t)out;
    return MMSYSERR_NOERROR;
}

int acmStreamPrepareHeader(void *has, ACMSTREAMHEADER *h, uint32_t flags)
{
    if (has == NULL)
        return MMSYSERR_INVALHANDLE;
    if (h == NULL || h->cbStruct < sizeof(ACMSTREAMHEADER))
        return MMSYSERR_INVALPARAM;
    h->fdwStatus |= STATUSF_PREPARED;
    return MMSYSERR_NOERROR;
}

int acmStreamUnprepareHeader(void *has, ACMSTREAMHEADER *h, uint32_t flags)
{
    if (has == NULL)
        return MMSYSERR_INVALHANDLE;
    if (h == NULL || h->cbStruct < sizeof(ACMSTREAMHEADER))
        return MMSYSERR_INVALPARAM;
    if (!(h->fdwStatus & STATUSF_PREPARED))
        return ACMERR_UNPREPARED;
    h->fdwStatus &= ~STATUSF_PREPARED;
    return MMSYSERR_NOERROR;
}

static float read_sample(const fmt_t *f, const uint8_t *p)
{
    switch (f->bits)
    {
    case 8:
        return (p[0] - 128) / 128.0f;
    case 16:
        return (int16_t)(p[0] | p[1] << 8) / 32768.0f;
    case 24:
        return (int32_t)((uint32_t)p[0] << 8 | (uint32_t)p[1] << 16 | (uint32_t)p[2] << 24) / 2147483648.0f;
    default:
        if (f->tag == WAVE_FORMAT_IEEE_FLOAT)
        {
            float v;
            memcpy(&v, p, 4);
            return v;
        }
        return (int32_t)((uint32_t)p[0] | (uint32_t)p[1] << 8 | (uint32_t)p[2] << 16 | (uint32_t)p[3] << 24) / 2147483648.0f;
    }
}

static void write_sample(const fmt_t *f, uint8_t *p, float v)
{
    if (f->tag == WAVE_FORMAT_IEEE_FLOAT)
    {
        memcpy(p, &v, 4);
        return;
    }
    if (v > 1.0f) v = 1.0f;
    if (v < -1.0f) v = -1.0f;
    int32_t x;
    switch (f->bits)
    {
    case 8:
        x = (int32_t)lrintf(v * 127.0f);
        p[0] = (uint8_t)(x + 128);
        break;
    case 16:
        x = (int32_t)lrintf(v * 32767.0f);
        p[0] = (uint8_t)x; p[1] = (uint8_t)(x >> 8);
        break;
    case 24:
        x = (int32_t)lrintf(v * 8388607.0f);
        p[0] = (uint8_t)x; p[1] = (uint8_t)(x >> 8); p[2] = (uint8_t)(x >> 16);
        break;
    default:
        x = (int32_t)llrint(v * 2147483647.0);
        p[0] = (uint8_t)x; p[1] = (uint8_t)(x >> 8); p[2] = (uint8_t)(x >> 16); p[3] = (uint8_t)(x >> 24);
        break;
    }
}

/* Input frame i (of the source layout in `in`, format `f`) mapped to the destination channels. */
static void map_frame(const stream_t *st, const fmt_t *f, const uint8_t *in, long i, float *out)
{
    const uint8_t *fr = in + (size_t)i * f->align;
    int bps = f->bits / 8, sc = f->channels, dc = st->dst.channels;
    if (dc == 1 && sc > 1)
    {
        float sum = 0;
        for (int c = 0; c < sc; c++)
            sum += read_sample(f, fr + c * bps);
        out[0] = sum / sc;
        return;
    }
    for (int c = 0; c < dc; c++)
        out[c] = read_sample(f, fr + (c % sc) * bps);
}

/* Resamples `frames` input frames into dst; returns bytes written or -1 when dst is too small. */
static long convert_frames(stream_t *st, const fmt_t *f, const uint8_t *in, long frames,
                           uint8_t *dst, long dstLen)
{
    int dc = st->dst.channels, dbps = st->dst.bits / 8;
    double step = (double)st->src.rate / st->dst.rate;
    float a[16], b[16];
    long written = 0;
    if (frames <= 0 || dc > 16)
        return dc > 16 ? -1 : 0;
    while (st->t <= frames - 1)
    {
        long i = (long)floor(st->t);
        double frac = st->t - i;
        if (i < 0)
            memcpy(a, st->prev, sizeof(float) * dc);
        else
            map_frame(st, f, in, i, a);
        if (frac > 0)
            map_frame(st, f, in, i + 1, b);
        if (written + st->dst.align > dstLen)
            return -1;
        for (int c = 0; c < dc; c++)
        {
            float v = frac > 0 ? (float)(a[c] + (b[c] - a[c]) * frac) : a[c];
            write_sample(&st->dst, dst + written + c * dbps, v);
        }
        written += st->dst.align;
        st->t += step;
    }
    st->t -= frames;
    map_frame(st, f, in, frames - 1, st->prev);
    return written;
}

int acmStreamConvert(void *has, ACMSTREAMHEADER *h, uint32_t flags)
{
    stream_t *st = has;
    if (st == NULL)
        return MMSYSERR_INVALHANDLE;
    if (h == NULL || h->cbStruct < sizeof(ACMSTREAMHEADER))
        return MMSYSERR_INVALPARAM;
    if (!(h->fdwStatus & STATUSF_PREPARED))
        return ACMERR_UNPREPARED;
    h->fdwStatus &= ~STATUSF_DONE;
    if (flags & ACM_STREAMCONVERTF_START)
    {
        st->t = 0;
        if (st->mh && !open_decoder(st))
            return MMSYSERR_ERROR;
    }
    long written;
    if (st->src.tag != WAVE_FORMAT_MPEGLAYER3)
    {
        long frames = h->cbSrcLength / st->src.align;
        written = convert_frames(st, &st->src, h->pbSrc, frames, h->pbDst, h->cbDstLength);
        h->cbSrcLengthUsed = (uint32_t)(frames * st->src.align);
    }
    else
    {
        /* Decode everything this block completes to 16-bit PCM, then convert that. */
        fmt_t pcm = { WAVE_FORMAT_PCM, st->src.channels, st->src.rate, 16, st->src.channels * 2, 0 };
        uint8_t *buf = NULL;
        size_t len = 0;
        off_t num;
        unsigned char *audio;
        size_t bytes;
        int r = mpg123_feed(st->mh, h->pbSrc, h->cbSrcLength);
        while (r == MPG123_OK || r == MPG123_NEW_FORMAT)
        {
            r = mpg123_decode_frame(st->mh, &num, &audio, &bytes);
            if ((r == MPG123_OK || r == MPG123_NEW_FORMAT) && bytes > 0)
            {
                uint8_t *nb = realloc(buf, len + bytes);
                if (nb == NULL)
                {
                    free(buf);
                    return MMSYSERR_NOMEM;
                }
                buf = nb;
                memcpy(buf + len, audio, bytes);
                len += bytes;
            }
        }
        if (r != MPG123_NEED_MORE && r != MPG123_DONE)
        {
            free(buf);
            return MMSYSERR_ERROR;
        }
        written = convert_frames(st, &pcm, buf, (long)(len / pcm.align), h->pbDst, h->cbDstLength);
        free(buf);
        h->cbSrcLengthUsed = h->cbSrcLength;
    }
    if (written < 0)
        return MMSYSERR_ERROR;
    h->cbDstLengthUsed = (uint32_t)written;
    h->fdwStatus |= STATUSF_DONE;
    return MMSYSERR_NOERROR;
}
