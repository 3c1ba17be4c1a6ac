/* Stand-in for CameraDiscovery.dll, the outside WS-Discovery client that 003 Search/WsDiscoverySearcher.cs
 * calls (cdecl). It does the work in a small form: StartSearch sends one WS-Discovery Probe (with the types and
 * scopes of InitializeSetting) over UDP to each address in the environment variable CAMERADISCOVERY_PROBE_ADDRESS
 * ("host:port", several separated by commas; unset: 239.255.255.250:3702, the protocol's multicast group) and hands
 * each ProbeMatch to the ProbeMatch/Hello callback; after PROBE_WAIT_MS it calls SearchComplete. With isHelloByeWait
 * it instead keeps listening until StopSearch, also for Hello (ProbeMatch/Hello callback) and Bye (Bye callback) sent
 * to the multicast group of the first IPv4 multicast address. A socket error goes to SearchFailed (errno).
 * isIpv6 is not used: the probe goes to the addresses of the setting. Its blocking calls are retried on EINTR: Mono
 * stops threads with signals for its garbage collector. Built by stubs/native/native.targets. */
#include <errno.h>
#include <netdb.h>
#include <netinet/in.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <time.h>
#include <unistd.h>

#define ADDRESS_SETTING "CAMERADISCOVERY_PROBE_ADDRESS"
#define DEFAULT_ADDRESS "239.255.255.250:3702"
#define PROBE_WAIT_MS 3000
#define MAX_ADDRESSES 16

/* NotifiedCameraInfo of WsDiscoverySearcher.cs: four LPStr, each a space-separated list. */
typedef struct { const char *Uuid, *XAddrsList, *TypesList, *ScopesList; } NotifiedCameraInfo;
typedef void (*InfoCallback)(NotifiedCameraInfo *info);
typedef void (*CompleteCallback)(void);
typedef void (*FailedCallback)(int resultCode);

static InfoCallback probeMatchCallback, byeCallback;
static CompleteCallback searchCompleteCallback;
static FailedCallback searchFailedCallback;
static char typesSetting[2048], scopesSetting[2048];
static volatile int searching = 1;
static volatile int generation; /* a search thread runs while generation is the one it started with */

static int JoinList(int count, char **items, char *out, size_t size)
{
    size_t used = 0;
    out[0] = 0;
    for (int i = 0; i < count; i++) {
        int n = snprintf(out + used, size - used, "%s%s", i ? " " : "", items[i] ? items[i] : "");
        if (n < 0 || (size_t)n >= size - used) return 1;
        used += n;
    }
    return 0;
}

int InitializeSetting(int isIpv6, int typec, char **types, int scopec, char **scopes)
{
    (void)isIpv6;
    if (typec < 0 || scopec < 0 || (typec > 0 && !types) || (scopec > 0 && !scopes)) return 1;
    return JoinList(typec, types, typesSetting, sizeof typesSetting) || JoinList(scopec, scopes, scopesSetting, sizeof scopesSetting);
}

void SetCallbackMethods(InfoCallback probeMatch, CompleteCallback searchComplete, FailedCallback searchFailed, InfoCallback bye)
{
    probeMatchCallback = probeMatch;
    searchCompleteCallback = searchComplete;
    searchFailedCallback = searchFailed;
    byeCallback = bye;
}

void SetSearchingFlag(int isSearching)
{
    searching = isSearching;
}

/* Returns the end of the start tag of the next element named local (any namespace prefix) at or after from. */
static const char *FindElement(const char *from, const char *local)
{
    size_t n = strlen(local);
    for (const char *p = strchr(from, '<'); p; p = strchr(p + 1, '<')) {
        const char *name = p + 1, *end = name + strcspn(name, " \t\r\n/>");
        if (*name == '/' || *name == '?' || *name == '!') continue;
        const char *colon = memchr(name, ':', end - name);
        if (colon) name = colon + 1;
        if ((size_t)(end - name) == n && !strncmp(name, local, n)) return strchr(end, '>');
    }
    return NULL;
}

/* Copies the text of the element local after from into out, whitespace runs made one space. */
static void ElementText(const char *from, const char *local, char *out, size_t size)
{
    const char *p = FindElement(from, local);
    size_t used = 0;
    if (p && p[-1] != '/') {
        for (p++; *p && *p != '<' && used + 1 < size; p++) {
            int space = *p == ' ' || *p == '\t' || *p == '\r' || *p == '\n';
            if (!space) out[used++] = *p;
            else if (used && out[used - 1] != ' ') out[used++] = ' ';
        }
        if (used && out[used - 1] == ' ') used--;
    }
    out[used] = 0;
}

/* Hands each ProbeMatch, Hello or Bye of one received message to its callback. */
static void HandleMessage(const char *message, int myGeneration)
{
    char action[256], uuid[256], xaddrs[1024], types[1024], scopes[4096];
    ElementText(message, "Action", action, sizeof action);
    const char *kind = strrchr(action, '/');
    kind = kind ? kind + 1 : action;
    const char *item = !strcmp(kind, "ProbeMatches") ? "ProbeMatch" : kind;
    InfoCallback callback = !strcmp(kind, "Bye") ? byeCallback
        : (!strcmp(kind, "ProbeMatches") || !strcmp(kind, "Hello")) ? probeMatchCallback : NULL;
    for (const char *p = message; callback && (p = FindElement(p, item)); ) {
        ElementText(p, "Address", uuid, sizeof uuid);
        ElementText(p, "Types", types, sizeof types);
        ElementText(p, "Scopes", scopes, sizeof scopes);
        ElementText(p, "XAddrs", xaddrs, sizeof xaddrs);
        NotifiedCameraInfo info = { strncmp(uuid, "urn:uuid:", 9) ? uuid : uuid + 9, xaddrs, types, scopes };
        if (searching && myGeneration == generation) callback(&info);
    }
}

/* Opens a socket on the port of an IPv4 multicast address, member of its group, to hear Hello and Bye. */
static int OpenListener(const struct addrinfo *address)
{
    const struct sockaddr_in *group = (const struct sockaddr_in *)address->ai_addr;
    if (address->ai_family != AF_INET || !IN_MULTICAST(ntohl(group->sin_addr.s_addr))) return -1;
    int listener = socket(AF_INET, SOCK_DGRAM, 0), on = 1;
    struct sockaddr_in any = { .sin_family = AF_INET, .sin_port = group->sin_port, .sin_addr.s_addr = htonl(INADDR_ANY) };
    struct ip_mreq membership = { .imr_multiaddr = group->sin_addr, .imr_interface.s_addr = htonl(INADDR_ANY) };
    if (listener >= 0 && (setsockopt(listener, SOL_SOCKET, SO_REUSEADDR, &on, sizeof on) < 0
        || bind(listener, (const struct sockaddr *)&any, sizeof any) < 0
        || setsockopt(listener, IPPROTO_IP, IP_ADD_MEMBERSHIP, &membership, sizeof membership) < 0)) {
        close(listener);
        listener = -1;
    }
    return listener;
}

/* Resolves one "host:port" of the setting ("[v6]:port" too; no port: 3702). */
static int Resolve(const char *item, struct addrinfo **address)
{
    struct addrinfo hints = { .ai_socktype = SOCK_DGRAM };
    char host[256];
    snprintf(host, sizeof host, "%s", item[0] == '[' ? item + 1 : item);
    char *colon = strrchr(host, ':');
    if (colon) *colon = 0;
    host[strcspn(host, "]")] = 0;
    return getaddrinfo(host, colon ? colon + 1 : "3702", &hints, address);
}

static long long NowMs(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1000LL + t.tv_nsec / 1000000;
}

static void *Search(void *argument)
{
    int myGeneration = (int)((intptr_t)argument >> 1), helloByeWait = (int)((intptr_t)argument & 1), error = 0;
    int sockets[2] = { -1, -1 }, count = 0;
    struct addrinfo *addresses[MAX_ADDRESSES];
    char list[1024], message[65536], *next;
    const char *setting = getenv(ADDRESS_SETTING);
    if (!setting || !*setting) setting = DEFAULT_ADDRESS;
    snprintf(list, sizeof list, "%s", setting);
    for (char *item = strtok_r(list, ", ", &next); item && count < MAX_ADDRESSES && !error; item = strtok_r(NULL, ", ", &next)) {
        if (Resolve(item, &addresses[count])) error = EHOSTUNREACH;
        else count++;
    }

    if (!error && !count) error = EHOSTUNREACH;
    else if (!error && (sockets[0] = socket(addresses[0]->ai_family, SOCK_DGRAM, 0)) < 0) error = errno;
    else if (!error) {
        unsigned char id[16];
        unsigned seed = (unsigned)NowMs() ^ (unsigned)getpid();
        for (int i = 0; i < 16; i++) id[i] = (unsigned char)rand_r(&seed);
        int length = snprintf(message, sizeof message,
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
            "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\""
            " xmlns:a=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\""
            " xmlns:d=\"http://schemas.xmlsoap.org/ws/2005/04/discovery\""
            " xmlns:dn=\"http://www.onvif.org/ver10/network/wsdl\"><s:Header>"
            "<a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/04/discovery/Probe</a:Action>"
            "<a:MessageID>urn:uuid:%02x%02x%02x%02x-%02x%02x-4%x%02x-%02x%02x-%02x%02x%02x%02x%02x%02x</a:MessageID>"
            "<a:ReplyTo><a:Address>http://schemas.xmlsoap.org/ws/2004/08/addressing/role/anonymous</a:Address></a:ReplyTo>"
            "<a:To s:mustUnderstand=\"1\">urn:schemas-xmlsoap-org:ws:2005:04:discovery</a:To>"
            "</s:Header><s:Body><d:Probe><d:Types>%s</d:Types><d:Scopes>%s</d:Scopes></d:Probe></s:Body></s:Envelope>",
            id[0], id[1], id[2], id[3], id[4], id[5], id[6] & 15, id[7], (id[8] & 0x3f) | 0x80, id[9],
            id[10], id[11], id[12], id[13], id[14], id[15], typesSetting, scopesSetting);
        for (int i = 0; i < count && !error; i++) {
            if (helloByeWait && sockets[1] < 0) sockets[1] = OpenListener(addresses[i]);
            ssize_t sent;
            while ((sent = sendto(sockets[0], message, length, 0, addresses[i]->ai_addr, addresses[i]->ai_addrlen)) < 0 && errno == EINTR) continue;
            if (sent < 0) error = errno;
        }
    }

    long long deadline = NowMs() + PROBE_WAIT_MS;
    while (!error && myGeneration == generation && (helloByeWait || NowMs() < deadline)) {
        struct pollfd polls[2] = { { sockets[0], POLLIN, 0 }, { sockets[1], POLLIN, 0 } };
        if (poll(polls, sockets[1] >= 0 ? 2 : 1, 100) < 0 && errno != EINTR) error = errno;
        for (int i = 0; i < 2 && !error; i++) {
            if (!(polls[i].revents & POLLIN)) continue;
            ssize_t n;
            while ((n = recv(sockets[i], message, sizeof message - 1, 0)) < 0 && errno == EINTR) continue;
            if (n < 0) continue;
            message[n] = 0;
            HandleMessage(message, myGeneration);
        }
    }

    if (myGeneration == generation) {
        if (error && searchFailedCallback) searchFailedCallback(error);
        else if (!error && !helloByeWait && searchCompleteCallback) searchCompleteCallback();
    }
    for (int i = 0; i < 2; i++) if (sockets[i] >= 0) close(sockets[i]);
    for (int i = 0; i < count; i++) freeaddrinfo(addresses[i]);
    return NULL;
}

int StopSearch(void)
{
    __sync_fetch_and_add(&generation, 1);
    return 0;
}

int StartSearch(int isIpv6, int isHelloByeWait)
{
    pthread_t thread;
    intptr_t argument = (intptr_t)__sync_add_and_fetch(&generation, 1) << 1 | (isHelloByeWait != 0);
    (void)isIpv6;
    if (pthread_create(&thread, NULL, Search, (void *)argument)) return 0;
    pthread_detach(thread);
    return 1;
}
