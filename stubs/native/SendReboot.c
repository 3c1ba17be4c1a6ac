/* Stand-in for SendReboot.dll, the outside helper that 003 Camera/Base/CameraBase.cs declares (cdecl) to send a
 * camera a reboot (mode 0), restart (2), image-service stop (4) or error reboot (6) request. It asks the camera
 * stand-in (stubs/CameraStandIn) in a wire format of the two stand-ins' own, not the real helper's: it connects to
 * srv_addr:port and sends "GET /-sendreboot-?mode=<mode>" with the user and password by Basic authentication.
 * It returns the codes its callers (CameraBase.2/.4/.5/.6.cs, CameraBaseModel.cs) handle: 0 when the camera takes
 * the request, 302 when it refuses the login (401), 304 when it refuses the request, 301 when no answer comes
 * (no connection, or useSSL, which this stand-in does not speak). Strings arrive as BSTR. Its blocking calls are
 * retried on EINTR: Mono stops threads with signals for its garbage collector. Built by stubs/native/native.targets. */
#include <errno.h>
#include <netdb.h>
#include <poll.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <unistd.h>

#define TIMEOUT_SECONDS 10

typedef const uint16_t *BSTR;

/* UTF-16 to UTF-8; 0 when it does not fit. */
static int ToUtf8(BSTR text, char *out, size_t size)
{
    static const unsigned char lead[] = { 0, 0, 0xC0, 0xE0, 0xF0 };
    size_t used = 0;
    for (; text && *text; text++) {
        uint32_t c = *text;
        if (c >= 0xD800 && c < 0xDC00 && text[1] >= 0xDC00 && text[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++text - 0xDC00);
        int n = c < 0x80 ? 1 : c < 0x800 ? 2 : c < 0x10000 ? 3 : 4;
        if (used + n >= size) return 0;
        out[used++] = (char)(n == 1 ? c : lead[n] | (c >> (6 * (n - 1))));
        for (int i = n - 2; i >= 0; i--) out[used++] = (char)(0x80 | ((c >> (6 * i)) & 0x3F));
    }
    out[used] = 0;
    return 1;
}

static void Base64(const char *in, char *out)
{
    static const char digits[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
    size_t length = strlen(in);
    for (size_t i = 0; i < length; i += 3) {
        uint32_t v = (uint32_t)(unsigned char)in[i] << 16 | (i + 1 < length ? (unsigned char)in[i + 1] << 8 : 0)
            | (i + 2 < length ? (unsigned char)in[i + 2] : 0);
        *out++ = digits[v >> 18 & 63];
        *out++ = digits[v >> 12 & 63];
        *out++ = i + 1 < length ? digits[v >> 6 & 63] : '=';
        *out++ = i + 2 < length ? digits[v & 63] : '=';
    }
    *out = 0;
}

/* connect, which a signal interrupts without stopping it: the connection goes on, and its end is waited for. */
static int ConnectSocket(int sock, const struct sockaddr *address, socklen_t length)
{
    struct pollfd connecting = { sock, POLLOUT, 0 };
    int error = 0, ready;
    socklen_t size = sizeof error;
    if (!connect(sock, address, length)) return 0;
    if (errno != EINTR) return -1;
    while ((ready = poll(&connecting, 1, TIMEOUT_SECONDS * 1000)) < 0 && errno == EINTR) continue;
    if (ready <= 0 || getsockopt(sock, SOL_SOCKET, SO_ERROR, &error, &size) || error) return -1;
    return 0;
}

/* Sends all of data; 0 when it could not. */
static int SendAll(int sock, const char *data, size_t length)
{
    ssize_t sent;
    while (length > 0) {
        if ((sent = send(sock, data, length, MSG_NOSIGNAL)) < 0 && errno == EINTR) continue;
        if (sent <= 0) return 0;
        data += sent;
        length -= sent;
    }
    return 1;
}

/* A connected TCP socket to host:port with send and receive timeouts, or -1. */
static int Connect(const char *host, int port)
{
    struct addrinfo hints, *found, *a;
    struct timeval timeout = { TIMEOUT_SECONDS, 0 };
    char service[16];
    int sock = -1;
    memset(&hints, 0, sizeof hints);
    hints.ai_socktype = SOCK_STREAM;
    snprintf(service, sizeof service, "%d", port > 0 ? port : 80);
    if (getaddrinfo(host, service, &hints, &found)) return -1;
    for (a = found; a && sock < 0; a = a->ai_next) {
        if ((sock = socket(a->ai_family, a->ai_socktype, a->ai_protocol)) < 0) continue;
        setsockopt(sock, SOL_SOCKET, SO_RCVTIMEO, &timeout, sizeof timeout);
        setsockopt(sock, SOL_SOCKET, SO_SNDTIMEO, &timeout, sizeof timeout);
        if (ConnectSocket(sock, a->ai_addr, a->ai_addrlen)) {
            close(sock);
            sock = -1;
        }
    }
    freeaddrinfo(found);
    return sock;
}

int SendReboot(int mode, BSTR srv_addr, int port, BSTR userId, BSTR passWd, int useSSL)
{
    char host[256], user[256], password[256], login[520], credentials[700], request[1024], reply[128];
    size_t used = 0;
    ssize_t got;
    int sock, n, status = 0;
    if (useSSL || !ToUtf8(srv_addr, host, sizeof host) || !ToUtf8(userId, user, sizeof user) || !ToUtf8(passWd, password, sizeof password))
        return 301;
    snprintf(login, sizeof login, "%s:%s", user, password);
    Base64(login, credentials);
    n = snprintf(request, sizeof request, "GET /-sendreboot-?mode=%d HTTP/1.0\r\nAuthorization: Basic %s\r\n\r\n", mode, credentials);
    if (n < 0 || (size_t)n >= sizeof request || (sock = Connect(host, port)) < 0) return 301;
    if (SendAll(sock, request, n)) {
        /* the status line: "HTTP/1.x <status> ..." */
        while (used < sizeof reply - 1) {
            if ((got = recv(sock, reply + used, sizeof reply - 1 - used, 0)) < 0 && errno == EINTR) continue;
            if (got <= 0) break;
            used += got;
            reply[used] = 0;
            if (strchr(reply, '\n')) break;
        }
        reply[used] = 0;
        if (sscanf(reply, "HTTP/%*s %d", &status) != 1) status = 0;
    }
    close(sock);
    return status == 200 ? 0 : status == 401 ? 302 : status ? 304 : 301;
}
