/* Stand-in for H264DecodeController.dll, the outside H.264 decoder and file writer whose exports 004
 * Tool/Mov/H265McDecControl.cs declares in class H264DecControl (cdecl). A decoder or file writer is not
 * rebuilt here: this plain stand-in answers that the library is not available (LoadDecLib, DecodeInit,
 * PutSliceData, StartDecodeIndex, SetPause and SetSliceNum return false), takes the data it is given without
 * using it, and reports no decode running (status 0, queue size 0, never paused). Built by
 * stubs/native/native.targets. */
#include <stdint.h>

typedef struct { void *imageBuffer; int imageSize, width, height, decodeTime, isDecodeError; } DecodedImageInfo;
typedef void (*DecodedImageAndTimeCallback)(DecodedImageInfo imageInfo);

int LoadDecLib(void) { return 0; }
void FreeDecLib(void) { }
int DecodeInit(int queueSize) { (void)queueSize; return 0; }
void DecodeTerm(void) { }
void PutSPSPPSData_Rec(const uint8_t *buf, int size) { (void)buf; (void)size; }
void DecodeSPSPPS(void) { }
void PutData(const uint8_t *buf, int index, int size) { (void)buf; (void)index; (void)size; }
int PutSliceData(const uint8_t *buf, int index, int size, int isKey) { (void)buf; (void)index; (void)size; (void)isKey; return 0; }
int StartDecodeIndex(int startFrameIndex, int decodeFrameLength) { (void)startFrameIndex; (void)decodeFrameLength; return 0; }
void StopDecode(void) { }
int IsPause(void) { return 0; }
int SetPause(int isPause) { (void)isPause; return 0; }
int SetSliceNum(int sliceNum) { (void)sliceNum; return 0; }
int GetDecodeStatus(void) { return 0; }
int GetReaderQueueSize(void) { return 0; }
void SetDecodedImageAndTimeCallback(DecodedImageAndTimeCallback callback) { (void)callback; }
