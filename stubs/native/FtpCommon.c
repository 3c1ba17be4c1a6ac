/* Stand-in for FtpCommon.dll, the outside FTP client that 003 Camera/Base/CameraBase.cs declares (cdecl) for the
 * old camera series. No FTP client is rebuilt here: this plain stand-in cannot connect, so every call but
 * FtpClose returns -1, the failure that CameraBase.CommandFileAndUpload.cs and CameraBaseModel.cs handle (a negative value is
 * no file size for GetFileByFTP). Strings arrive as BSTR. Built by stubs/native/native.targets. */
#include <stdint.h>

typedef const uint16_t *BSTR;

int FtpConnect(BSTR srv_addr, BSTR userId, BSTR passWd) { (void)srv_addr; (void)userId; (void)passWd; return -1; }
int FtpClose(void) { return 0; }
int FtpPut(BSTR filePath, const void *fileData, int64_t fileSize) { (void)filePath; (void)fileData; (void)fileSize; return -1; }
int FtpGet(BSTR filePath, uint8_t *fileData, int64_t *fileSize) { (void)filePath; (void)fileData; (void)fileSize; return -1; }
int FtpCreateDir(BSTR filePath) { (void)filePath; return -1; }
int FtpIsDir(BSTR dirPath) { (void)dirPath; return -1; }
int FtpRemoveDirALL(BSTR dirPath) { (void)dirPath; return -1; }
