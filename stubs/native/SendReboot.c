/* Stand-in for SendReboot.dll, the outside helper that 003 Camera/Base/CameraBase.cs declares (cdecl) to send
 * a reboot or stop request (mode 0, 2, 4, 6) to an old-series camera. It is not rebuilt here: this plain
 * stand-in sends nothing and returns -1, the failure its callers handle (a network error).
 * Strings arrive as BSTR. Built by stubs/native/native.targets. */
#include <stdint.h>

typedef const uint16_t *BSTR;

int SendReboot(int mode, BSTR srv_addr, int port, BSTR userId, BSTR passWd, int useSSL)
{
    (void)mode; (void)srv_addr; (void)port; (void)userId; (void)passWd; (void)useSSL;
    return -1;
}
