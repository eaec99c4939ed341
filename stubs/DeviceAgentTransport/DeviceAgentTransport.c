/* Stand-in for the device side of the smart-device transport (DeviceAgentTransport.dll), which
 * can't be had here: a native library that Mono loads for the Compact Framework runtime's
 * DllImport("DeviceAgentTransport.dll"). It exports GetDeviceAgentTransport, GetNewPacket and
 * SetAllocationModel, and hands out COM objects whose vtables follow IDeviceAgentTransport,
 * IDevicePacketStream and IPacket as 001 declares them: IUnknown's three slots first, then each
 * method returning an HRESULT with the managed return value as its last (out) parameter.
 * Slots nothing calls return E_NOTIMPL.
 *
 * Services: AcknowledgeLaunch(n, ids) listens on 127.0.0.1, port BASE + i for the i-th service id,
 * BASE being the environment variable DEVICE_AGENT_TRANSPORT_PORT (default 4530); its ids arrive as
 * Mono marshals a string array without an element type, 8-bit strings. AcceptConnectionEx(id),
 * id in UTF-16, accepts one connection there and returns its packet stream.
 *
 * Framing on the socket: each packet is an Int32 body length, then the body: its elements in
 * order, each a type byte (DataType: 2 Int32, 5 byte array, 6 string) and its data: Int32: 4 bytes;
 * byte array: Int32 length, then the bytes; string: Int32 length in bytes, then UTF-16LE
 * characters. Integers are little-endian. IPacket.Count is the number of data bytes the packet
 * holds (an Int32 counts 4), which the runtime sizes its chunks by. Strings are returned in memory
 * from malloc, which Mono frees.
 * Build: gcc -shared -fPIC -o libDeviceAgentTransport.so DeviceAgentTransport.c
 */
#include <errno.h>
#include <netinet/in.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

typedef int32_t HRESULT;
typedef int16_t VARIANT_BOOL;
typedef uint16_t WCHAR;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

#define S_OK 0
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_FAIL ((HRESULT)0x80004005)
#define E_INVALIDARG ((HRESULT)0x80070057)

enum { Int32Type = 2, ByteArrayType = 5, StringType = 6 };

static const GUID IID_IUnknown = {0, 0, 0, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}};
static const GUID IID_IDeviceAgentTransport = {0xA28F4830, 0x7032, 0x44FE, {0x90, 0x38, 0xC2, 0x15, 0xAC, 0x29, 0x8C, 0x22}};
static const GUID IID_IDevicePacketStream = {0xBD6A1F9F, 0x086E, 0x41DF, {0xBA, 0xD2, 0x6C, 0x7B, 0x24, 0x82, 0x5D, 0xCF}};
static const GUID IID_IPacket = {0x2F6015CC, 0x2710, 0x4AA1, {0x94, 0x08, 0xEA, 0xD0, 0x56, 0xB5, 0x55, 0xE1}};

/* Every object starts with its vtable, then its reference count and interface. */
typedef struct Object {
    void **vtbl;
    int refs;
    const GUID *iid;
} Object;

static HRESULT QueryInterface(Object *self, const GUID *iid, void **out)
{
    if (memcmp(iid, &IID_IUnknown, sizeof(GUID)) != 0 && memcmp(iid, self->iid, sizeof(GUID)) != 0) {
        *out = NULL;
        return E_NOINTERFACE;
    }
    __sync_add_and_fetch(&self->refs, 1);
    *out = self;
    return S_OK;
}

static uint32_t AddRef(Object *self)
{
    return __sync_add_and_fetch(&self->refs, 1);
}

static uint32_t Release(Object *self);

static HRESULT NotImplemented(void)
{
    return E_NOTIMPL;
}

static void *NewObject(size_t size, void **vtbl, const GUID *iid)
{
    Object *o = calloc(1, size);
    o->vtbl = vtbl;
    o->refs = 1;
    o->iid = iid;
    return o;
}

/* ---- IPacket ---- */
typedef struct {
    Object base;
    uint8_t *data;
    int32_t length, capacity, position, count;
} Packet;

static void Put(Packet *p, const void *src, int32_t n)
{
    if (p->length + n > p->capacity) {
        p->capacity = (p->length + n) * 2;
        p->data = realloc(p->data, p->capacity);
    }
    memcpy(p->data + p->length, src, n);
    p->length += n;
}

static HRESULT PacketWriteInt32(Packet *p, int32_t value)
{
    uint8_t type = Int32Type;
    Put(p, &type, 1);
    Put(p, &value, 4);
    p->count += 4;
    return S_OK;
}

static HRESULT PacketWriteBytes(Packet *p, const uint8_t *buffer, uint32_t size)
{
    uint8_t type = ByteArrayType;
    int32_t length = (int32_t)size;
    Put(p, &type, 1);
    Put(p, &length, 4);
    Put(p, buffer, length);
    p->count += length;
    return S_OK;
}

static HRESULT PacketReadString(Packet *p, WCHAR **out)
{
    int32_t length;
    if (p->position + 5 > p->length || p->data[p->position] != StringType)
        return E_FAIL;
    memcpy(&length, p->data + p->position + 1, 4);
    if (length < 0 || p->position + 5 + length > p->length)
        return E_FAIL;
    WCHAR *s = malloc(length + sizeof(WCHAR));
    memcpy(s, p->data + p->position + 5, length);
    s[length / sizeof(WCHAR)] = 0;
    p->position += 5 + length;
    *out = s;
    return S_OK;
}

static HRESULT PacketGetCount(Packet *p, int32_t *out)
{
    *out = p->count;
    return S_OK;
}

static HRESULT PacketIsEndOfPacket(Packet *p, VARIANT_BOOL *out)
{
    *out = p->position >= p->length ? -1 : 0;
    return S_OK;
}

static void *PacketVtbl[] = {
    QueryInterface, AddRef, Release,
    NotImplemented, NotImplemented,       /* WriteByte, ReadByte */
    PacketWriteInt32, NotImplemented,     /* WriteInt32, ReadInt32 */
    NotImplemented, NotImplemented,       /* WriteBool, ReadBool */
    NotImplemented, PacketReadString,     /* WriteString, ReadString */
    NotImplemented, NotImplemented,       /* WriteChar, ReadChar */
    PacketWriteBytes, NotImplemented,     /* WriteBytes, ReadBytes */
    NotImplemented,                       /* ReadDataType */
    PacketGetCount,                       /* Count */
    NotImplemented,                       /* Reset */
    PacketIsEndOfPacket,
};

/* ---- IDevicePacketStream ---- */
typedef struct {
    Object base;
    int fd;
} Stream;

static int Transfer(int fd, uint8_t *buffer, int32_t n, int sending)
{
    while (n > 0) {
        ssize_t done = sending ? send(fd, buffer, n, MSG_NOSIGNAL) : recv(fd, buffer, n, 0);
        if (done <= 0)
            return 0;
        buffer += done;
        n -= done;
    }
    return 1;
}

static HRESULT StreamRead(Stream *s, Packet **out)
{
    int32_t length;
    if (!Transfer(s->fd, (uint8_t *)&length, 4, 0) || length < 0)
        return E_FAIL;
    Packet *p = NewObject(sizeof(Packet), PacketVtbl, &IID_IPacket);
    p->data = malloc(length + 1);
    p->capacity = length + 1;
    p->length = length;
    if (!Transfer(s->fd, p->data, length, 0)) {
        Release(&p->base);
        return E_FAIL;
    }
    /* Count the data bytes of the elements received. */
    for (int32_t at = 0; at + 5 <= length;) {
        int32_t size = 4;
        if (p->data[at] != Int32Type)
            memcpy(&size, p->data + at + 1, 4);
        p->count += size;
        at += p->data[at] == Int32Type ? 5 : 5 + size;
    }
    *out = p;
    return S_OK;
}

static HRESULT StreamWrite(Stream *s, Packet *p)
{
    if (!Transfer(s->fd, (uint8_t *)&p->length, 4, 1) || !Transfer(s->fd, p->data, p->length, 1))
        return E_FAIL;
    return S_OK;
}

static HRESULT StreamIsConnected(Stream *s, VARIANT_BOOL *out)
{
    char c;
    ssize_t n = s->fd < 0 ? 0 : recv(s->fd, &c, 1, MSG_PEEK | MSG_DONTWAIT);
    *out = n > 0 || (n < 0 && (errno == EAGAIN || errno == EWOULDBLOCK)) ? -1 : 0;
    return S_OK;
}

static HRESULT StreamDisconnect(Stream *s)
{
    int fd = __sync_lock_test_and_set(&s->fd, -1);
    if (fd >= 0) {
        shutdown(fd, SHUT_RDWR);
        close(fd);
    }
    return S_OK;
}

static void *StreamVtbl[] = {
    QueryInterface, AddRef, Release,
    StreamRead, StreamWrite,
    NotImplemented,                       /* IsPacketAvailable */
    NotImplemented, NotImplemented,       /* Buffering get, set */
    StreamIsConnected, StreamDisconnect,
    NotImplemented,                       /* MaxPacketSize */
};

/* ---- IDeviceAgentTransport ---- */
#define MAX_SERVICES 8

typedef struct {
    Object base;
    uint32_t services;
    char ids[MAX_SERVICES][64];
    int listeners[MAX_SERVICES];
} Transport;

static HRESULT TransportAcknowledgeLaunch(Transport *t, uint32_t count, char **ids)
{
    const char *setting = getenv("DEVICE_AGENT_TRANSPORT_PORT");
    int base = setting ? atoi(setting) : 4530;
    if (count > MAX_SERVICES)
        return E_INVALIDARG;
    for (uint32_t i = 0; i < count; i++) {
        strncpy(t->ids[i], ids[i], 63);

        struct sockaddr_in address = {0};
        address.sin_family = AF_INET;
        address.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
        address.sin_port = htons(base + i);
        int yes = 1;
        int fd = socket(AF_INET, SOCK_STREAM, 0);
        setsockopt(fd, SOL_SOCKET, SO_REUSEADDR, &yes, sizeof(yes));
        if (bind(fd, (struct sockaddr *)&address, sizeof(address)) != 0 || listen(fd, 1) != 0) {
            close(fd);
            return E_FAIL;
        }
        t->listeners[i] = fd;
    }
    t->services = count;
    return S_OK;
}

static HRESULT TransportAcceptConnectionEx(Transport *t, const WCHAR *id, Stream **out)
{
    for (uint32_t i = 0; i < t->services; i++) {
        int n = 0;
        while (t->ids[i][n] && t->ids[i][n] == id[n])
            n++;
        if (t->ids[i][n] != id[n])
            continue;
        int fd = accept(t->listeners[i], NULL, NULL);
        close(t->listeners[i]);
        if (fd < 0)
            return E_FAIL;
        Stream *s = NewObject(sizeof(Stream), StreamVtbl, &IID_IDevicePacketStream);
        s->fd = fd;
        *out = s;
        return S_OK;
    }
    return E_INVALIDARG;
}

static void *TransportVtbl[] = {
    QueryInterface, AddRef, Release,
    TransportAcknowledgeLaunch, TransportAcceptConnectionEx,
    NotImplemented, NotImplemented,       /* RegisterShutdownCallback, UnregisterShutdownCallback */
};

static uint32_t Release(Object *self)
{
    int refs = __sync_sub_and_fetch(&self->refs, 1);
    if (refs == 0) {
        if (self->vtbl == PacketVtbl)
            free(((Packet *)self)->data);
        else if (self->vtbl == StreamVtbl)
            StreamDisconnect((Stream *)self);
        free(self);
    }
    return refs;
}

/* ---- exports ---- */
static uint32_t s_AllocationModel;

void SetAllocationModel(uint32_t allocationModel)
{
    s_AllocationModel = allocationModel;
}

void GetNewPacket(Object **packet)
{
    *packet = NewObject(sizeof(Packet), PacketVtbl, &IID_IPacket);
}

void GetDeviceAgentTransport(Object **transport)
{
    *transport = NewObject(sizeof(Transport), TransportVtbl, &IID_IDeviceAgentTransport);
}
