/* Stand-in for H264McDecodeController.dll and, built with -DHEVC, H265McDecodeController.dll: the outside
 * multi-core video decoders that 004 Tool/Mov (H264McDecControl, H265McDecControl, H264DeoderUtility) calls
 * (cdecl). A decoder is not rebuilt here; this plain stand-in lets the player code run. PutData counts the
 * frames of the Annex B stream it is given (each frame led by its SPS, as H264DecoderManager/H265DecoderManager
 * write it) and reads the picture size from the first SPS. StartDecode/StartDecodeAndPlay(start, end) then report, on a
 * thread, frames start..end-1 of the stream to the SetDecodedImageCallback callback as blank (black) images
 * of that size, 32 bits a pixel (Bgr32, stride width * 4). StopDecode stops the reporting. Built by
 * stubs/native/native.targets. */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

/* DecodedImageInfo of 004 Tool/Mov/DecodedImageInfo.cs, handed by value. */
typedef struct { void *imageBuffer; int imageSize, width, height, decodeTime, isDecodeError; } DecodedImageInfo;
typedef void (*DecodedImageCallback)(DecodedImageInfo imageInfo);

typedef struct { int start, end, width, height, stop, detached; DecodedImageCallback callback; } DecodeJob;

static DecodedImageCallback decodedImageCallback;
static int frameCount, frameWidth, frameHeight;
static DecodeJob *currentJob;
static pthread_t currentThread;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

typedef struct { uint8_t data[256]; size_t size, bit; } BitReader;

static unsigned Bits(BitReader *r, int n)
{
    unsigned value = 0;
    for (; n > 0; n--, r->bit++)
        value = value << 1 | (r->bit / 8 < r->size ? (r->data[r->bit / 8] >> (7 - r->bit % 8)) & 1 : 0);
    return value;
}

static unsigned Ue(BitReader *r)
{
    int zeros = 0;
    while (!Bits(r, 1) && zeros < 32 && r->bit / 8 < r->size) zeros++;
    return (1u << zeros) - 1 + Bits(r, zeros);
}

#ifdef HEVC
#define IS_SPS(nal) (((nal)[0] >> 1 & 0x3f) == 33)
#define NAL_HEADER 2
/* Picture size from an H.265 SPS (after the NAL header, emulation bytes removed). */
static void ReadSize(BitReader *r, int *width, int *height)
{
    Bits(r, 4);
    int subLayers = Bits(r, 3), subW = 2, subH = 2;
    Bits(r, 1);
    Bits(r, 32); Bits(r, 32); Bits(r, 32); /* general profile_tier_level */
    int present[8];
    for (int i = 0; i < subLayers; i++) present[i] = Bits(r, 2);
    if (subLayers > 0) for (int i = subLayers; i < 8; i++) Bits(r, 2);
    for (int i = 0; i < subLayers; i++) {
        if (present[i] & 2) { Bits(r, 32); Bits(r, 32); Bits(r, 24); }
        if (present[i] & 1) Bits(r, 8);
    }
    Ue(r);
    unsigned chroma = Ue(r);
    if (chroma == 3) Bits(r, 1);
    if (chroma != 1) subH = 1;
    if (chroma == 0 || chroma == 3) subW = 1;
    *width = Ue(r);
    *height = Ue(r);
    if (Bits(r, 1)) {
        unsigned left = Ue(r), right = Ue(r), top = Ue(r), bottom = Ue(r);
        *width -= subW * (left + right);
        *height -= subH * (top + bottom);
    }
}
#else
#define IS_SPS(nal) (((nal)[0] & 0x1f) == 7)
#define NAL_HEADER 1
static int Se(BitReader *r)
{
    unsigned v = Ue(r);
    return v & 1 ? (int)((v + 1) / 2) : -(int)(v / 2);
}

/* Picture size from an H.264 SPS (after the NAL header, emulation bytes removed). */
static void ReadSize(BitReader *r, int *width, int *height)
{
    unsigned profile = Bits(r, 8), chroma = 1;
    Bits(r, 16);
    Ue(r);
    if (profile == 100 || profile == 110 || profile == 122 || profile == 244 || profile == 44 || profile == 83
        || profile == 86 || profile == 118 || profile == 128 || profile == 138 || profile == 139 || profile == 134) {
        chroma = Ue(r);
        if (chroma == 3) Bits(r, 1);
        Ue(r); Ue(r); Bits(r, 1);
        if (Bits(r, 1))
            for (int i = 0; i < (chroma != 3 ? 8 : 12); i++) {
                if (!Bits(r, 1)) continue;
                for (int j = 0, last = 8, next = 8; j < (i < 6 ? 16 : 64); j++) {
                    if (next) next = (last + Se(r) + 256) % 256;
                    if (next) last = next;
                }
            }
    }
    Ue(r);
    unsigned pocType = Ue(r);
    if (pocType == 0) Ue(r);
    else if (pocType == 1) {
        Bits(r, 1); Se(r); Se(r);
        for (unsigned i = Ue(r); i > 0; i--) Se(r);
    }
    Ue(r); Bits(r, 1);
    int mbWidth = Ue(r) + 1, mapHeight = Ue(r) + 1, frameMbsOnly = Bits(r, 1);
    if (!frameMbsOnly) Bits(r, 1);
    Bits(r, 1);
    *width = mbWidth * 16;
    *height = (2 - frameMbsOnly) * mapHeight * 16;
    if (Bits(r, 1)) {
        unsigned left = Ue(r), right = Ue(r), top = Ue(r), bottom = Ue(r);
        int cropX = chroma == 1 || chroma == 2 ? 2 : 1, cropY = (chroma == 1 ? 2 : 1) * (2 - frameMbsOnly);
        *width -= cropX * (left + right);
        *height -= cropY * (top + bottom);
    }
}
#endif

static void *Decode(void *argument)
{
    DecodeJob *job = argument;
    int size = job->width * job->height * 4;
    void *image = calloc(1, size);
    for (int frame = job->start; image && frame < job->end && !__sync_fetch_and_add(&job->stop, 0); frame++) {
        DecodedImageInfo info = { image, size, job->width, job->height, 0, 0 };
        job->callback(info);
    }
    free(image);
    if (job->detached) free(job);
    return NULL;
}

void StopDecode(void)
{
    pthread_mutex_lock(&lock);
    DecodeJob *job = currentJob;
    pthread_t thread = currentThread;
    currentJob = NULL;
    pthread_mutex_unlock(&lock);
    if (!job) return;
    __sync_fetch_and_add(&job->stop, 1);
    if (pthread_equal(thread, pthread_self())) { /* stopped from inside the callback: the thread frees the job */
        job->detached = 1;
        pthread_detach(thread);
        return;
    }
    pthread_join(thread, NULL);
    free(job);
}

void FreeDecLib(void)
{
    StopDecode();
}

void SetDecodedImageCallback(DecodedImageCallback callback)
{
    decodedImageCallback = callback;
}

void PutData(const uint8_t *buf, int size)
{
    int frames = 0, width = 0, height = 0;
    for (int i = 0; buf && i + 3 + NAL_HEADER <= size; i++) {
        if (buf[i] || buf[i + 1] || buf[i + 2] != 1 || !IS_SPS(buf + i + 3)) continue;
        if (frames++) continue;
        BitReader r = { .size = 0 };
        for (int j = i + 3 + NAL_HEADER, zeros = 0; j < size && r.size < sizeof r.data; j++) {
            if (zeros >= 2 && buf[j] == 3) { zeros = 0; continue; }
            if (zeros >= 2 && buf[j] <= 1) break; /* next start code */
            zeros = buf[j] ? 0 : zeros + 1;
            r.data[r.size++] = buf[j];
        }
        ReadSize(&r, &width, &height);
    }
    frameCount = frames;
    frameWidth = width > 0 && width <= 16384 ? width : 0;
    frameHeight = height > 0 && height <= 16384 ? height : 0;
}

int StartDecode(int startFrameIndex, int decodeFrameLength)
{
    StopDecode();
    if (!decodedImageCallback || !frameWidth || !frameHeight || startFrameIndex < 0) return 0;
    DecodeJob *job = malloc(sizeof *job);
    if (!job) return 0;
    *job = (DecodeJob){ startFrameIndex, decodeFrameLength < frameCount ? decodeFrameLength : frameCount,
                        frameWidth, frameHeight, 0, 0, decodedImageCallback };
    pthread_mutex_lock(&lock);
    int started = !pthread_create(&currentThread, NULL, Decode, job);
    currentJob = started ? job : NULL;
    pthread_mutex_unlock(&lock);
    if (!started) free(job);
    return started;
}

int StartDecodeAndPlay(int startFrameIndex, int decodeFrameLength)
{
    return StartDecode(startFrameIndex, decodeFrameLength);
}
