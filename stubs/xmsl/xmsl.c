/* Stand-in for the hardware library libxmsl (XMSL sessions and modules, Liberatus board calls,
 * XtoEdid helpers, USB over IP driver), which is not served by any registry: a plain native
 * library with no hardware behind it. It answers every function that Solnerel.Device's
 * NativeMethods declares: success codes, the monotonic clock, one device with plain
 * information, sessions and modules as handles. It also answers the board and IP change calls
 * that Utilities.Device declares. What the program sets and reads back (audio volumes, board
 * custom call values) is kept; EDID and picture helpers compute from their input; a frame
 * written to a file is a blank PNG of the module's frame size. Of events it sends the IP
 * addresses the machine holds when IP change monitoring starts, on a receiver board a monitor
 * plugged in each video output and, on a transmitter board, a video signal (1920x1080 at 60 Hz)
 * on each video input when the session opens; a started net client's first frame once it is
 * linked to a compositor input. The monitors' EDID is the file that the setting
 * XMSL_STANDIN_MONITOR_EDID names; without it a transmitter board's output has no monitor.
 * The board answered is the one of the program that loads it, named by the setting
 * XMSL_STANDIN_BOARD (the library is told nothing else before it is asked for the board):
 * "rx", a receiver board (no video input, four video outputs, microphone and line-in, headphone
 * and line-out), or "tx" (the default), a transmitter board (one video input and output).
 * The unit's physical events are the lines of the file that the setting XMSL_STANDIN_EVENTS
 * names, read from its start once the session is made and followed as lines are appended: USB
 * devices plugged and unplugged, keys pressed, touches, cables and monitors plugged and unplugged
 * (see HandleEventLine). Nothing else is sent of them. A plugged USB device is attached where the
 * rules, focus and transmitters that the program sets send it. */
#define _GNU_SOURCE /* the recursive mutex initializer */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <arpa/inet.h>
#include <ifaddrs.h>
#include <net/if.h>

#define XMSL_OK 0
#define XMSL_FAIL_BAD_PARAMETER 2
#define XMSL_FAIL_INVALID_FILE_PATH 20
#define XMSL_FAIL_MODULE_INVALID 21
#define XMSL_FAIL_INVALID_FILE_FORMAT 24
#define XMSL_FAIL_UNSUPPORTED_FORMAT 34
#define AUDIO_PORT_COUNT 8
#define AUDIO_VOLUME_MAX 100
#define MONITOR_EDID_SIZE_MAX 256

typedef void (*Xmsl_EventNotifyCb)(void *hSession, int eEventID, void *poEventData, void *pvUserData);

typedef struct
{
    Xmsl_EventNotifyCb pfnEventNotify;
    void *pvUserData;
    uint32_t uiDeviceIndex;
    uint32_t aauiVolume[2][AUDIO_PORT_COUNT]; /* [bInput][port] */
    int32_t aabMuted[2][AUDIO_PORT_COUNT];
} Session;

typedef struct { uint32_t uiWidth, uiHeight; } Xmsl_Size;
typedef struct { uint32_t uiNumerator, uiDenominator; } Xmsl_FrameRate;
typedef struct { Xmsl_Size oFrameSize; Xmsl_FrameRate oFrameRate; int32_t bInterlaced; } Xmsl_VideoMode;
typedef struct
{
    Xmsl_VideoMode oMode;
    uint32_t uiPixelClock, uiHorzFrontPorch, uiHorzBackPorch, uiHorzSync, uiVertFrontPorch, uiVertBackPorch, uiVertSync;
    int32_t bHorzSyncPolarity, bVertSyncPolarity;
} Xmsl_VideoParameters;

/* the mode of the video signals: a transmitter board's inputs and every display (a receiver
 * board's monitors run at it) */
static const Xmsl_VideoMode g_oInputMode = { { 1920, 1080 }, { 60, 1 }, 0 };

#pragma pack(push, 1)
typedef struct
{
    uint16_t m_uiBuild;
    uint8_t m_uiMinor;
    uint8_t m_uiMajor;
} Xmsl_Version;
#pragma pack(pop)

typedef struct
{
    int32_t m_eSubDeviceType;
    uint32_t m_uiThermometerId;
    char m_szName[16];
} Xmsl_ThermometerInfo;

typedef struct
{
    uint16_t m_uiDeviceId;
    uint16_t m_uiVendorId;
    uint32_t m_uiSubSystemId;
    uint32_t m_uiAsicRev;
    uint32_t m_uiPcbRev;
    char m_szProductName[64];
    char m_szSerialNumber[64];
    char m_szPcbNumber[64];
    char m_szFirmwareVersion[64];
    int32_t m_bSysProcessorOnBoard;
    int32_t m_bSysProcessorOnPrimaryBus;
    int32_t m_bExtProcessorAvailable;
    uint32_t m_uiLocalMemorySize;
    uint32_t m_uiSystemMemorySize;
    uint32_t m_uiMaxApertureSize;
    uint32_t m_uiChipCount;
    uint32_t m_uiChipIndex;
    char m_szPinsReleaseDate[12];
    uint32_t m_uiVinCount;
    uint32_t m_uiVinPassthroughCount;
    uint32_t m_uiVoutCount;
    uint32_t m_uiOnBoardVoutCount;
    uint32_t m_uiAinCount;
    uint32_t m_uiAoutCount;
    uint32_t m_uiThermometerCount;
    Xmsl_ThermometerInfo m_aoThermoInfo[8];
} Xmsl_DeviceInfo;

static uint64_t g_uiNextModuleHandle = 0;
static int g_iBoard = 1;

/* the session the unit's events go to, and what they change; the lock is held while they are told */
#define VIDEO_PORT_COUNT 8
static pthread_mutex_t g_oEventLock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static Session *g_poEventSession = NULL;
static int32_t g_abMonitorUnplugged[VIDEO_PORT_COUNT];
static int32_t g_abVinUnplugged[VIDEO_PORT_COUNT];
static void *FollowEvents(void *pvPath);

/* tells the event session an event, as the library tells its events */
static void NotifyEvent(int eEventID, void *poEventData)
{
    if (g_poEventSession != NULL)
        g_poEventSession->pfnEventNotify(g_poEventSession, eEventID, poEventData, g_poEventSession->pvUserData);
}

/* Library, board and session */

static int IsReceiverBoard(void)
{
    const char *szBoard = getenv("XMSL_STANDIN_BOARD");
    return szBoard != NULL && strcmp(szBoard, "rx") == 0;
}

Xmsl_Version Xmsl_GetVersion(void)
{
    Xmsl_Version oVersion = { 0, 0, 1 };
    return oVersion;
}

uint64_t Xmsl_GetMonotonicTimeUsec(void)
{
    struct timespec oNow;
    clock_gettime(CLOCK_MONOTONIC, &oNow);
    return (uint64_t)oNow.tv_sec * 1000000u + (uint64_t)oNow.tv_nsec / 1000u;
}

uint32_t Xmsl_GetDeviceCount(void) { return 1; }

int Xmsl_GetDeviceInfo(uint32_t uiDeviceIndex, Xmsl_DeviceInfo *poDeviceInfo)
{
    if (uiDeviceIndex >= Xmsl_GetDeviceCount() || poDeviceInfo == NULL)
    {
        return 2; /* bad parameter */
    }
    memset(poDeviceInfo, 0, sizeof(*poDeviceInfo));
    strcpy(poDeviceInfo->m_szProductName, "XMSL stand-in");
    strcpy(poDeviceInfo->m_szSerialNumber, "000000000000");
    strcpy(poDeviceInfo->m_szPcbNumber, "0");
    strcpy(poDeviceInfo->m_szFirmwareVersion, "0.0.0");
    strcpy(poDeviceInfo->m_szPinsReleaseDate, "2000-01-01");
    poDeviceInfo->m_uiChipCount = 1;
    if (IsReceiverBoard())
    {
        /* audio ports: the embedded ones of the video ports first, then the analog ones */
        poDeviceInfo->m_uiVinCount = 0;
        poDeviceInfo->m_uiVoutCount = 4;
        poDeviceInfo->m_uiOnBoardVoutCount = 4;
        poDeviceInfo->m_uiAinCount = 2;
        poDeviceInfo->m_uiAoutCount = 6;
    }
    else
    {
        poDeviceInfo->m_uiVinCount = 1;
        poDeviceInfo->m_uiVoutCount = 1;
        poDeviceInfo->m_uiOnBoardVoutCount = 1;
        poDeviceInfo->m_uiAinCount = 1;
        poDeviceInfo->m_uiAoutCount = 1;
    }
    poDeviceInfo->m_uiThermometerCount = 1;
    strcpy(poDeviceInfo->m_aoThermoInfo[0].m_szName, "Board");
    return XMSL_OK;
}

int Xmsl_GetDeviceTemperature(uint32_t uiDeviceIndex, uint32_t uiThermometerId, uint32_t *puiTemperature)
{
    (void)uiDeviceIndex; (void)uiThermometerId;
    *puiTemperature = 400; /* tenths of a degree C */
    return XMSL_OK;
}

void Xmsl_SetMsgLogOptions(uint32_t uiLogLevel, int32_t bLogToFile) { (void)uiLogLevel; (void)bLogToFile; }

/* The EDID of the monitor plugged in each video output is the file (128 or 256 bytes) that the
 * setting XMSL_STANDIN_MONITOR_EDID names. Reads it into pauiEdid (MONITOR_EDID_SIZE_MAX bytes)
 * and returns its size, 0 when there is none. */
static uint32_t ReadMonitorEdid(uint8_t *pauiEdid)
{
    const char *szEdidPath = getenv("XMSL_STANDIN_MONITOR_EDID");
    FILE *poFile = (szEdidPath != NULL && *szEdidPath != '\0') ? fopen(szEdidPath, "rb") : NULL;
    if (poFile == NULL)
        return 0;
    size_t uiSize = fread(pauiEdid, 1, MONITOR_EDID_SIZE_MAX, poFile);
    fclose(poFile);
    return (uint32_t)(uiSize - uiSize % 128);
}

/* A receiver board has a monitor plugged in each video output, with the EDID given or none: it
 * tells so once the session is made, from a thread of its own as the library tells its events
 * (XmslEvent_MonitorHotPlugDetected), for each video output (not the analog audio ones); the
 * receiver waits for one on each video output before it sets them up. */
static void *ReportMonitorsPlugged(void *pvSession)
{
    Session *poSession = pvSession;
    Xmsl_DeviceInfo oDeviceInfo;
    Xmsl_GetDeviceInfo(poSession->uiDeviceIndex, &oDeviceInfo);
    for (uint32_t uiVoutIndex = 0; uiVoutIndex < oDeviceInfo.m_uiVoutCount; uiVoutIndex++)
    {
        struct { int32_t m_eVoutType; uint32_t m_uiVoutIndex; int32_t m_bPlugged; } oEvent = { 0, uiVoutIndex, !g_abMonitorUnplugged[uiVoutIndex] };
        poSession->pfnEventNotify(poSession, 14, &oEvent, poSession->pvUserData);
    }
    return NULL;
}

/* a transmitter board's video input carries a signal (XmslEvent_VideoInModeChanged) while its cable is in */
static void ReportVideoInSignal(Session *poSession, uint32_t uiPort)
{
    struct { uint32_t uiPortIndex; int32_t bValidSignal; Xmsl_VideoParameters oVideoParams; uint32_t uiEventPairUid; } oEvent;
    memset(&oEvent, 0, sizeof(oEvent));
    oEvent.uiPortIndex = uiPort;
    oEvent.bValidSignal = !g_abVinUnplugged[uiPort];
    if (oEvent.bValidSignal)
        oEvent.oVideoParams.oMode = g_oInputMode;
    poSession->pfnEventNotify(poSession, 4, &oEvent, poSession->pvUserData);
}

int Xmsl_CreateSession(void **phSession, uint32_t uiDeviceIndex, Xmsl_EventNotifyCb pfnEventNotify, void *pvUserData)
{
    if (uiDeviceIndex >= Xmsl_GetDeviceCount())
    {
        *phSession = NULL;
        return 2;
    }
    Session *poSession = calloc(1, sizeof(Session));
    poSession->pfnEventNotify = pfnEventNotify;
    poSession->pvUserData = pvUserData;
    poSession->uiDeviceIndex = uiDeviceIndex;
    for (int i = 0; i < AUDIO_PORT_COUNT; i++)
    {
        poSession->aauiVolume[0][i] = poSession->aauiVolume[1][i] = AUDIO_VOLUME_MAX / 2;
    }
    *phSession = poSession;
    pthread_t oThread;
    if (IsReceiverBoard() && pfnEventNotify != NULL && pthread_create(&oThread, NULL, ReportMonitorsPlugged, poSession) == 0)
        pthread_detach(oThread);
    Xmsl_DeviceInfo oDeviceInfo;
    Xmsl_GetDeviceInfo(uiDeviceIndex, &oDeviceInfo);
    for (uint32_t uiPort = 0; pfnEventNotify != NULL && uiPort < oDeviceInfo.m_uiVinCount; uiPort++)
        ReportVideoInSignal(poSession, uiPort);
    if (pfnEventNotify != NULL)
    {
        pthread_mutex_lock(&g_oEventLock);
        static int bFollowing = 0;
        const char *szEventsPath = getenv("XMSL_STANDIN_EVENTS");
        g_poEventSession = poSession;
        if (!bFollowing && szEventsPath != NULL && *szEventsPath != '\0' && pthread_create(&oThread, NULL, FollowEvents, (void *)szEventsPath) == 0)
        {
            pthread_detach(oThread);
            bFollowing = 1;
        }
        pthread_mutex_unlock(&g_oEventLock);
    }
    return XMSL_OK;
}

int Xmsl_DestroySession(void *hSession)
{
    pthread_mutex_lock(&g_oEventLock);
    if (g_poEventSession == hSession)
        g_poEventSession = NULL;
    pthread_mutex_unlock(&g_oEventLock);
    free(hSession);
    return XMSL_OK;
}
int32_t Xmsl_IsHdcpCapable(void *hSession) { (void)hSession; return 0; }
int32_t Xmsl_IsHdcpEnabled(void *hSession) { (void)hSession; return 0; }
typedef struct
{
    int32_t m_eType; /* audio in 0, audio out 1 */
    int32_t m_eAudioType; /* digital 0, analog 1 */
    int32_t m_flSupportedFormats;
} Xmsl_IoInfo;

int Xmsl_GetIoInfo(void *hSession, uint32_t uiPortIndex, Xmsl_IoInfo *poIoInfo)
{
    Xmsl_DeviceInfo oDeviceInfo;
    Xmsl_GetDeviceInfo(((Session *)hSession)->uiDeviceIndex, &oDeviceInfo);
    uint32_t uiVideoCount = (poIoInfo->m_eType == 0) ? oDeviceInfo.m_uiVinCount : oDeviceInfo.m_uiVoutCount;
    uint32_t uiAudioCount = (poIoInfo->m_eType == 0) ? oDeviceInfo.m_uiAinCount : oDeviceInfo.m_uiAoutCount;
    if (uiPortIndex >= uiAudioCount)
    {
        return 2; /* no such port */
    }
    poIoInfo->m_eAudioType = (uiPortIndex < uiVideoCount) ? 0 : 1;
    poIoInfo->m_flSupportedFormats = 1 << 4; /* 16-bit stereo 48000 Hz */
    return XMSL_OK;
}
typedef struct
{
    uint32_t uiMinVolume, uiMaxVolume, uiCurVolume;
    int32_t bMuted;
    int32_t iMinVolumeGainDb, iMaxVolumeGainDb, iCurVolumeGainDb;
} Xmsl_AudioVolumeInfo;

/* volumes and mutes are kept per session, input or output, and port; a volume step is one dB
 * (gains in hundredths of a dB), as the receiver's sliders count them */
int Xmsl_GetAudioVolume(void *hSession, int32_t bInput, uint32_t uiPortIndex, Xmsl_AudioVolumeInfo *poVolumeInfo)
{
    if (hSession == NULL || uiPortIndex >= AUDIO_PORT_COUNT)
        return XMSL_FAIL_BAD_PARAMETER;
    Session *poSession = hSession;
    memset(poVolumeInfo, 0, sizeof(*poVolumeInfo));
    poVolumeInfo->uiMaxVolume = AUDIO_VOLUME_MAX;
    poVolumeInfo->uiCurVolume = poSession->aauiVolume[bInput != 0][uiPortIndex];
    poVolumeInfo->iMaxVolumeGainDb = AUDIO_VOLUME_MAX * 100;
    poVolumeInfo->iCurVolumeGainDb = (int32_t)poVolumeInfo->uiCurVolume * 100;
    poVolumeInfo->bMuted = poSession->aabMuted[bInput != 0][uiPortIndex];
    return XMSL_OK;
}
int Xmsl_SetAudioVolume(void *hSession, int32_t bInput, uint32_t uiPortIndex, uint32_t uiVolume)
{
    if (hSession == NULL || uiPortIndex >= AUDIO_PORT_COUNT || uiVolume > AUDIO_VOLUME_MAX)
        return XMSL_FAIL_BAD_PARAMETER;
    ((Session *)hSession)->aauiVolume[bInput != 0][uiPortIndex] = uiVolume;
    return XMSL_OK;
}
int Xmsl_MuteAudio(void *hSession, int32_t bInput, uint32_t uiPortIndex, int32_t bMute)
{
    if (hSession == NULL || uiPortIndex >= AUDIO_PORT_COUNT)
        return XMSL_FAIL_BAD_PARAMETER;
    ((Session *)hSession)->aabMuted[bInput != 0][uiPortIndex] = bMute != 0;
    return XMSL_OK;
}
typedef struct
{
    int32_t m_bIsConnected;
    uint32_t m_uiEdidSize;
    int32_t m_bEdidOverrideSupported;
    uint32_t m_uiEdidOverrideSize;
} Xmsl_MonitorInfo;

/* the monitor of every video output not unplugged: connected when its EDID is given and on a receiver board, no override */
int Xmsl_GetMonitorInfo(void *hSession, const uint32_t *poVoutId, Xmsl_MonitorInfo *poMonitorInfo)
{
    (void)hSession;
    uint8_t auiEdid[MONITOR_EDID_SIZE_MAX];
    memset(poMonitorInfo, 0, sizeof(*poMonitorInfo));
    if (poVoutId[1] < VIDEO_PORT_COUNT && g_abMonitorUnplugged[poVoutId[1]])
        return XMSL_OK;
    poMonitorInfo->m_uiEdidSize = ReadMonitorEdid(auiEdid);
    poMonitorInfo->m_bIsConnected = poMonitorInfo->m_uiEdidSize > 0 || IsReceiverBoard();
    return XMSL_OK;
}
int Xmsl_GetMonitorEdid(void *hSession, void *poVoutId, int32_t bOverride, uint32_t uiEdidSize, uint8_t *pauiEdid)
{
    (void)hSession; (void)poVoutId; (void)bOverride;
    uint8_t auiEdid[MONITOR_EDID_SIZE_MAX];
    uint32_t uiMonitorEdidSize = ReadMonitorEdid(auiEdid);
    if (uiMonitorEdidSize == 0)
        return XMSL_FAIL_BAD_PARAMETER; /* no EDID */
    memset(pauiEdid, 0, uiEdidSize);
    memcpy(pauiEdid, auiEdid, uiEdidSize < uiMonitorEdidSize ? uiEdidSize : uiMonitorEdidSize);
    return XMSL_OK;
}
/* any mode is shown as asked: the nearest parameters are those of the mode itself */
int Xmsl_GetNearestVideoParam(void *hSession, void *poVoutId, const Xmsl_VideoMode *poVideoMode, Xmsl_VideoParameters *poVideoParameters)
{
    (void)hSession; (void)poVoutId;
    memset(poVideoParameters, 0, sizeof(*poVideoParameters));
    poVideoParameters->oMode = *poVideoMode;
    return XMSL_OK;
}
int Xmsl_SetKsvLink(void *hSession, uint32_t uiRxInputIndex, const char *szTxAddress, uint32_t uiTxOutputIndex, int32_t bLink) { (void)hSession; (void)uiRxInputIndex; (void)szTxAddress; (void)uiTxOutputIndex; (void)bLink; return XMSL_OK; }
int Xmsl_SyncDeviceClockClient(void *hSession, uint32_t uiPortIndex, uint32_t uiFlags, const char *szServerHost, uint32_t uiServerPort) { (void)hSession; (void)uiPortIndex; (void)uiFlags; (void)szServerHost; (void)uiServerPort; return XMSL_OK; }
int Xmsl_AddNetBondingArpTarget(void *hSession, const char *szIpAddress) { (void)hSession; (void)szIpAddress; return XMSL_OK; }
int Xmsl_RemoveNetBondingArpTarget(void *hSession, const char *szIpAddress) { (void)hSession; (void)szIpAddress; return XMSL_OK; }

int Liberatus_Load(void) { return XMSL_OK; }
int Liberatus_UnLoad(void) { return XMSL_OK; }
uint32_t Liberatus_GetDeviceCount(void) { return 1; }
void *Liberatus_GetDevice(uint32_t uiIndex) { return uiIndex < Liberatus_GetDeviceCount() ? (void *)&g_iBoard : NULL; }
/* Custom calls come in Get/Set pairs (odd Get, even Set: 25/26, 27/28, 29/30): a Set keeps its
 * value, the Get of its pair reads it back (zero until set). */
#define CUSTOM_CALL_PAIR_COUNT 32
#define CUSTOM_CALL_VALUE_SIZE 16
static uint8_t g_aauiCustomCallValues[CUSTOM_CALL_PAIR_COUNT][CUSTOM_CALL_VALUE_SIZE];

int LBoard_CustomCall(void *hDevice, int eCallId, void *pvIn, uint32_t uiInSize, void *pvOut, uint32_t uiOutSize)
{
    if (hDevice == NULL || eCallId < 1 || (eCallId - 1) / 2 >= CUSTOM_CALL_PAIR_COUNT)
        return -2; /* invalid parameter */
    uint8_t *puiValue = g_aauiCustomCallValues[(eCallId - 1) / 2];
    if (pvIn != NULL)
        memcpy(puiValue, pvIn, uiInSize < CUSTOM_CALL_VALUE_SIZE ? uiInSize : CUSTOM_CALL_VALUE_SIZE);
    if (pvOut != NULL)
    {
        memset(pvOut, 0, uiOutSize);
        memcpy(pvOut, puiValue, uiOutSize < CUSTOM_CALL_VALUE_SIZE ? uiOutSize : CUSTOM_CALL_VALUE_SIZE);
    }
    return XMSL_OK;
}

typedef struct
{
    uint32_t uiSize;
    uint32_t uiDecoderLimit;
    uint32_t uiEncoderLimit;
} LBoard_Info;

int LBoard_GetBoardInformation(void *hDevice, LBoard_Info *poBoardInfo)
{
    if (hDevice == NULL || poBoardInfo == NULL)
    {
        return -2; /* invalid parameter */
    }
    poBoardInfo->uiDecoderLimit = 4;
    poBoardInfo->uiEncoderLimit = 4;
    return XMSL_OK;
}

/* IP change notifications: when monitoring starts, each interface of the machine that holds an
 * IPv4 address (loopback aside) is reported once as added; later changes are not watched. */

typedef struct
{
    int32_t eOperation; /* 0: added */
    char szInterfaceName[16];
    char szIPAddress[46];
    int32_t iEventMark;
} InterfaceChangeValue;

typedef void (*OnIPChange)(InterfaceChangeValue *poReturnData);
static OnIPChange g_pfnOnIPChange = NULL;
static int32_t g_iEventMark = 0;

int StartMonitoringIPChanges(OnIPChange pfnCallback)
{
    struct ifaddrs *poList, *poItem;
    g_pfnOnIPChange = pfnCallback;
    if (getifaddrs(&poList) != 0)
        return XMSL_OK;
    for (poItem = poList; poItem != NULL; poItem = poItem->ifa_next)
    {
        if (poItem->ifa_addr == NULL || poItem->ifa_addr->sa_family != AF_INET || (poItem->ifa_flags & IFF_LOOPBACK))
            continue;
        InterfaceChangeValue oValue = { 0, "", "", g_iEventMark++ };
        strncpy(oValue.szInterfaceName, poItem->ifa_name, sizeof(oValue.szInterfaceName) - 1);
        inet_ntop(AF_INET, &((struct sockaddr_in *)poItem->ifa_addr)->sin_addr, oValue.szIPAddress, sizeof(oValue.szIPAddress));
        pfnCallback(&oValue);
    }
    freeifaddrs(poList);
    return XMSL_OK;
}

int StopMonitoringIPChanges(void) { g_pfnOnIPChange = NULL; return XMSL_OK; }

/* Modules: each handle keeps its type, its session, whether it is started and its frame size (the
 * input signal's for a capture, a display and an X display surface, the asked size for the modules
 * whose parameters begin with one, none for the others). */

typedef struct
{
    int32_t eType;
    void *pvPrivateData;
} Xmsl_ModuleParamHdr;

typedef struct
{
    uint64_t hModule;
    int32_t eType;
    Session *poSession;
    int32_t bStarted;
    Xmsl_Size oFrameSize;
} Module;

#define MODULE_SLOT_COUNT 256
static Module g_aoModules[MODULE_SLOT_COUNT];

static Module *FindModule(uint64_t hModule)
{
    Module *poModule = &g_aoModules[hModule % MODULE_SLOT_COUNT];
    return (hModule != 0 && poModule->hModule == hModule) ? poModule : NULL;
}

int Xmsl_CreateModule(void *hSession, Xmsl_ModuleParamHdr *poParam, uint64_t *phModule)
{
    if (hSession == NULL || poParam == NULL)
    {
        *phModule = 0;
        return 2;
    }
    *phModule = __atomic_add_fetch(&g_uiNextModuleHandle, 1, __ATOMIC_SEQ_CST);
    Module *poModule = &g_aoModules[*phModule % MODULE_SLOT_COUNT];
    memset(poModule, 0, sizeof(*poModule));
    poModule->hModule = *phModule;
    poModule->eType = poParam->eType;
    poModule->poSession = hSession;
    switch (poParam->eType)
    {
    case 0: /* capture: the input's signal */
    case 4: /* display: the monitor's mode */
    case 13: /* X display surface: a screen of the same mode */
        poModule->oFrameSize = g_oInputMode.oFrameSize;
        break;
    case 3: case 5: case 6: case 7: case 8: /* drawing, net server, file writer, external, compositor */
        poModule->oFrameSize = *(const Xmsl_Size *)(poParam + 1);
        break;
    }
    return XMSL_OK;
}
int Xmsl_DestroyModule(uint64_t hModule)
{
    Module *poModule = FindModule(hModule);
    if (poModule != NULL)
        poModule->hModule = 0;
    return XMSL_OK;
}
typedef struct
{
    Session *poSession;
    struct { uint64_t m_hModule; uint32_t m_uiInputIndex; uint64_t m_uiTimestampUsec; } oEvent;
} FirstFrame;

/* tells, from a thread of its own as the library tells its events, the first frame that reached a
 * compositor input (XmslEvent_FirstFrameReady) */
static void *ReportFirstFrame(void *pvFirstFrame)
{
    FirstFrame *poFirstFrame = pvFirstFrame;
    Session *poSession = poFirstFrame->poSession;
    poSession->pfnEventNotify(poSession, 22, &poFirstFrame->oEvent, poSession->pvUserData);
    free(poFirstFrame);
    return NULL;
}

/* A started net client streams from the address it was made with: once it is linked to a
 * compositor input, its first frame reaches that input. */
int Xmsl_ConnectModule(uint64_t hSource, uint64_t hDestination, uint32_t uiPortIndex, void *poLinkParam, void *pvReserved)
{
    (void)poLinkParam; (void)pvReserved;
    Module *poSource = FindModule(hSource), *poDestination = FindModule(hDestination);
    if (poSource != NULL && poSource->eType == 1 /* net client */ && poSource->bStarted
        && poDestination != NULL && poDestination->eType == 8 /* compositor */ && poDestination->poSession->pfnEventNotify != NULL)
    {
        FirstFrame *poFirstFrame = malloc(sizeof(FirstFrame));
        poFirstFrame->poSession = poDestination->poSession;
        poFirstFrame->oEvent.m_hModule = hDestination;
        poFirstFrame->oEvent.m_uiInputIndex = uiPortIndex;
        poFirstFrame->oEvent.m_uiTimestampUsec = Xmsl_GetMonotonicTimeUsec();
        pthread_t oThread;
        if (pthread_create(&oThread, NULL, ReportFirstFrame, poFirstFrame) == 0)
            pthread_detach(oThread);
        else
            free(poFirstFrame);
    }
    return XMSL_OK;
}
int Xmsl_DisconnectModule(uint64_t hSource, uint64_t hDestination, uint32_t uiPortIndex) { (void)hSource; (void)hDestination; (void)uiPortIndex; return XMSL_OK; }
int Xmsl_SetModuleParamEx(uint64_t hModule, void *poParamEx) { (void)hModule; (void)poParamEx; return XMSL_OK; }
int Xmsl_StartSource(uint64_t hModule)
{
    Module *poModule = FindModule(hModule);
    if (poModule != NULL)
        poModule->bStarted = 1;
    return XMSL_OK;
}
int Xmsl_StopSource(uint64_t hModule)
{
    Module *poModule = FindModule(hModule);
    if (poModule != NULL)
        poModule->bStarted = 0;
    return XMSL_OK;
}
int Xmsl_PauseModule(uint64_t hModule, int32_t bPause) { (void)hModule; (void)bPause; return XMSL_OK; }
int Xmsl_GetModuleStats(uint64_t hModule, void *poStats) { (void)hModule; (void)poStats; return XMSL_OK; }
int Xmsl_GetModuleStatsEx(uint64_t hModule, void *poVideoStats, void *poAudioStats) { (void)hModule; (void)poVideoStats; (void)poAudioStats; return XMSL_OK; }
int Xmsl_GetVideoFrameInfo(uint64_t hModule, Xmsl_Size *poFrameSize, Xmsl_FrameRate *poFrameRate, int32_t *pePixelFormat)
{
    Module *poModule = FindModule(hModule);
    if (poModule == NULL && !IsReceiverBoard())
        return XMSL_FAIL_MODULE_INVALID;
    *poFrameSize = poModule != NULL ? poModule->oFrameSize : (Xmsl_Size){ 0, 0 };
    /* on a receiver board, the 1080p60 mode of the monitors it reports plugged in */
    if (IsReceiverBoard() && poFrameSize->uiWidth == 0)
        *poFrameSize = g_oInputMode.oFrameSize;
    *poFrameRate = g_oInputMode.oFrameRate;
    *pePixelFormat = 0;
    return XMSL_OK;
}
int Xmsl_GetAudioParameters(uint64_t hModule, void *poAudioParameters) { (void)hModule; (void)poAudioParameters; return XMSL_OK; }
/* a display runs at its frame size, at the rate of the video signals */
int Xmsl_GetDisplayVideoParameters(uint64_t hModule, Xmsl_VideoParameters *poVideoParameters)
{
    Module *poModule = FindModule(hModule);
    if (poModule == NULL)
        return XMSL_FAIL_MODULE_INVALID;
    memset(poVideoParameters, 0, sizeof(*poVideoParameters));
    poVideoParameters->oMode.oFrameSize = poModule->oFrameSize;
    poVideoParameters->oMode.oFrameRate = g_oInputMode.oFrameRate;
    return XMSL_OK;
}
int Xmsl_GetNetClientContentInfo(uint64_t hModule, void *poVideoContentInfo, void *poAudioContentInfo) { (void)hModule; (void)poVideoContentInfo; (void)poAudioContentInfo; return XMSL_OK; }
int Xmsl_OverwriteInputParameter(uint64_t hModule, void *paoParam, uint32_t uiCount) { (void)hModule; (void)paoParam; (void)uiCount; return XMSL_OK; }
int Xmsl_SetUserInitData(uint64_t hModule, void *pvUserData, uint32_t uiSize) { (void)hModule; (void)pvUserData; (void)uiSize; return XMSL_OK; }

/* A frame written to a file is a blank (black, 8-bit grey) PNG of the module's frame size: zlib
 * stored blocks, no compression. */
static uint32_t Crc32(uint32_t uiCrc, const uint8_t *puiData, size_t uiSize)
{
    uiCrc = ~uiCrc;
    while (uiSize-- > 0)
    {
        uiCrc ^= *puiData++;
        for (int i = 0; i < 8; i++)
            uiCrc = (uiCrc >> 1) ^ (0xEDB88320u & -(uiCrc & 1));
    }
    return ~uiCrc;
}

static void PutBigEndian32(uint8_t *puiTo, uint32_t uiValue)
{
    puiTo[0] = uiValue >> 24; puiTo[1] = uiValue >> 16; puiTo[2] = uiValue >> 8; puiTo[3] = uiValue;
}

static void WritePngChunk(FILE *poFile, const char *szType, const uint8_t *puiData, uint32_t uiSize)
{
    uint8_t auiHeader[8], auiCrc[4];
    PutBigEndian32(auiHeader, uiSize);
    memcpy(auiHeader + 4, szType, 4);
    fwrite(auiHeader, 1, 8, poFile);
    fwrite(puiData, 1, uiSize, poFile);
    PutBigEndian32(auiCrc, Crc32(Crc32(0, auiHeader + 4, 4), puiData, uiSize));
    fwrite(auiCrc, 1, 4, poFile);
}

static int WriteBlankPng(const char *szFilePath, Xmsl_Size oSize)
{
    /* rows of a filter byte and the pixels, all zero, in stored deflate blocks of up to 65535 bytes */
    size_t uiRawSize = (size_t)oSize.uiHeight * (oSize.uiWidth + 1);
    size_t uiBlockCount = uiRawSize / 65535 + 1;
    size_t uiDataSize = 2 + uiBlockCount * 5 + uiRawSize + 4;
    uint8_t *puiData = calloc(1, uiDataSize), *puiAt = puiData;
    FILE *poFile = (puiData != NULL) ? fopen(szFilePath, "wb") : NULL;
    if (poFile == NULL)
    {
        free(puiData);
        return XMSL_FAIL_INVALID_FILE_PATH;
    }
    *puiAt++ = 0x78; *puiAt++ = 0x01;
    for (size_t uiLeft = uiRawSize; ; )
    {
        uint16_t uiBlockSize = uiLeft < 65535 ? (uint16_t)uiLeft : 65535;
        uiLeft -= uiBlockSize;
        *puiAt++ = (uiLeft == 0);
        *puiAt++ = uiBlockSize & 0xFF; *puiAt++ = uiBlockSize >> 8;
        *puiAt++ = ~uiBlockSize & 0xFF; *puiAt++ = (uint16_t)~uiBlockSize >> 8;
        puiAt += uiBlockSize;
        if (uiLeft == 0)
            break;
    }
    /* Adler-32 of zeros: 1 + 0 = 1 and the sum of that running 1, once per byte */
    PutBigEndian32(puiAt, (uint32_t)((uiRawSize % 65521) << 16 | 1));
    puiAt += 4;
    uint8_t auiHeader[13] = { 0 };
    PutBigEndian32(auiHeader, oSize.uiWidth);
    PutBigEndian32(auiHeader + 4, oSize.uiHeight);
    auiHeader[8] = 8; /* bit depth, colour type 0: grey */
    fwrite("\x89PNG\r\n\x1a\n", 1, 8, poFile);
    WritePngChunk(poFile, "IHDR", auiHeader, sizeof(auiHeader));
    WritePngChunk(poFile, "IDAT", puiData, (uint32_t)(puiAt - puiData));
    WritePngChunk(poFile, "IEND", NULL, 0);
    free(puiData);
    return fclose(poFile) == 0 ? XMSL_OK : XMSL_FAIL_INVALID_FILE_PATH;
}

int Xmsl_WriteNextFrameToPngFile(uint64_t hModule, const char *szFilePath)
{
    Module *poModule = FindModule(hModule);
    if (poModule == NULL)
        return XMSL_FAIL_MODULE_INVALID;
    if (szFilePath == NULL || poModule->oFrameSize.uiWidth == 0 || poModule->oFrameSize.uiHeight == 0)
        return XMSL_FAIL_BAD_PARAMETER;
    return WriteBlankPng(szFilePath, poModule->oFrameSize);
}
int Xmsl_WriteNextFrameToImageFile(uint64_t hModule, const char *szFilePath, int eFormat, int32_t bAppend)
{
    (void)bAppend;
    return (eFormat == 0 /* PNG */) ? Xmsl_WriteNextFrameToPngFile(hModule, szFilePath) : XMSL_FAIL_UNSUPPORTED_FORMAT;
}
uint32_t Xmsl_GetWriteFrameWaitingCount(uint64_t hModule) { (void)hModule; return 0; }

/* Drawing */

int Xmsl_DrawSolidRectangle(uint64_t hModule, void *poRect, void *poColor) { (void)hModule; (void)poRect; (void)poColor; return XMSL_OK; }
int Xmsl_DrawText(uint64_t hModule, const char *szText, uint32_t uiFontHeight, void *poPosition, void *poColor, void *poClipRect, int32_t bTransparency) { (void)hModule; (void)szText; (void)uiFontHeight; (void)poPosition; (void)poColor; (void)poClipRect; (void)bTransparency; return XMSL_OK; }
int Xmsl_GetTextSize(uint64_t hModule, const char *szText, uint32_t uiFontHeight, uint32_t *poSize, int32_t *poOrigin, int32_t *poAdvance)
{
    (void)hModule;
    /* a plain fixed-pitch measure: half the font height per character */
    poSize[0] = (uint32_t)(szText ? strlen(szText) : 0) * (uiFontHeight / 2);
    poSize[1] = uiFontHeight;
    poOrigin[0] = poOrigin[1] = 0;
    poAdvance[0] = (int32_t)poSize[0];
    poAdvance[1] = 0;
    return XMSL_OK;
}
int Xmsl_FlushDrawing(uint64_t hModule) { (void)hModule; return XMSL_OK; }
int Xmsl_EnumerateFontFaces(uint64_t hModule, uint32_t uiIndex, void *poFontFace) { (void)hModule; (void)uiIndex; (void)poFontFace; return 1; /* no font face at this index */ }
int Xmsl_SelectFontFace(uint64_t hModule, void *poFontFace) { (void)hModule; (void)poFontFace; return XMSL_OK; }
/* the size a PNG (IHDR, big-endian) or GIF (logical screen, little-endian) header gives */
int Xmsl_GetPictureFileSize(const char *szFilePath, Xmsl_Size *poSize)
{
    uint8_t auiHeader[24];
    FILE *poFile = fopen(szFilePath, "rb");
    if (poFile == NULL)
        return XMSL_FAIL_INVALID_FILE_PATH;
    size_t uiRead = fread(auiHeader, 1, sizeof(auiHeader), poFile);
    fclose(poFile);
    if (uiRead >= 24 && memcmp(auiHeader, "\x89PNG\r\n\x1a\n", 8) == 0 && memcmp(auiHeader + 12, "IHDR", 4) == 0)
    {
        poSize->uiWidth = (uint32_t)auiHeader[16] << 24 | auiHeader[17] << 16 | auiHeader[18] << 8 | auiHeader[19];
        poSize->uiHeight = (uint32_t)auiHeader[20] << 24 | auiHeader[21] << 16 | auiHeader[22] << 8 | auiHeader[23];
        return XMSL_OK;
    }
    if (uiRead >= 10 && (memcmp(auiHeader, "GIF87a", 6) == 0 || memcmp(auiHeader, "GIF89a", 6) == 0))
    {
        poSize->uiWidth = auiHeader[6] | auiHeader[7] << 8;
        poSize->uiHeight = auiHeader[8] | auiHeader[9] << 8;
        return XMSL_OK;
    }
    return XMSL_FAIL_INVALID_FILE_FORMAT;
}
int Xmsl_DrawPictureFile(uint64_t hModule, const char *szFilePath, void *poInRect, void *poOutRect, void *poClipRect, int eScaling, int32_t bTransparency) { (void)hModule; (void)szFilePath; (void)poInRect; (void)poOutRect; (void)poClipRect; (void)eScaling; (void)bTransparency; return XMSL_OK; }

/* EDID (XtoEdid) */

void XtoEdid_Load(void) { }
void XtoEdid_Unload(void) { }
int32_t XtoEdid_FilterAndApplyEdid(void *poEdidData, int32_t bApply) { (void)poEdidData; (void)bApply; return 1; }
/* audio is present when the first extension is a CEA-861 block with its basic audio bit set */
int32_t XtoEdid_IsAudioSupported(const uint8_t *puiEdid, int32_t *pbIsAudioPresent)
{
    *pbIsAudioPresent = puiEdid[126] >= 1 && puiEdid[128] == 0x02 && (puiEdid[131] & 0x40) != 0;
    return 1;
}

typedef struct
{
    uint32_t uiHActive, uiVActive, uiVRate_Hz, uiHRate_kHz, uiPixelClock_kHz;
    uint32_t uiHFPorch, uiHSync, uiHBPorch, uiVFPorch, uiVSync, uiVBPorch, uiCombinedVideoDetails;
    uint32_t auiReserved2[2];
} LVideo_VidParam;

/* every mode is valid on every output: the recommended mode is the one given */
int32_t XtoEdid_ValidateVidParam(uint32_t uiOutputIndex, const LVideo_VidParam *poVidParam, LVideo_VidParam *poValidVidParam)
{
    (void)uiOutputIndex;
    *poValidVidParam = *poVidParam;
    return 1;
}
void XtoEdid_SetFrameDecimationOption(int32_t bEnable) { (void)bEnable; }

/* USB over IP, receiver and transmitter sides */

/* The receiver's USB devices: each plugged one is attached where its rule sends it (Follow, and
 * Default before the program gives one: the focused transmitter; AttachToSpecificTx: the address
 * given; Detach: nowhere; Virtualize: locally) when that transmitter is registered and the device
 * is not excluded from it (nor, by the local address, from all), else locally ("0.0.0.0"). The
 * callback given at Enable is told each device, and again when its state or address changes. */
#define USB_DEVICE_COUNT_MAX 32
#define USB_ADDRESS_COUNT_MAX 16
#define USB_ADDRESS_SIZE 64
#define LOCAL_ADDRESS "0.0.0.0"
typedef void (*Xmsl_UsbDeviceNotifyCb)(const char *szBusId, uint32_t eState, const char *szAttachedAddr, uint32_t eType, uint32_t uiClass,
                                       uint32_t uiDeviceId, const char *szVendorName, const char *szProductName, const char *szSerialNumber, void *pvUserData);
typedef struct
{
    char szBusId[32], szVendorName[64], szProductName[64], szSerialNumber[64];
    uint32_t eType, uiClass, uiDeviceId, eRule, uiExcludedCount, eReportedState;
    char szRuleAddr[USB_ADDRESS_SIZE], szReportedAddr[USB_ADDRESS_SIZE];
    char aszExcludedAddr[USB_ADDRESS_COUNT_MAX][USB_ADDRESS_SIZE];
} UsbDevice;
enum { USB_STATE_DETACHED = 0, USB_STATE_ATTACHED = 1, USB_STATE_VIRTUALIZED = 2, USB_STATE_REMOVED = 3 };
enum { USB_RULE_DEFAULT = 0, USB_RULE_VIRTUALIZE = 1, USB_RULE_ATTACH = 2, USB_RULE_FOLLOW = 3, USB_RULE_DETACH = 4 };
static UsbDevice g_aoUsbDevices[USB_DEVICE_COUNT_MAX];
static uint32_t g_uiUsbDeviceCount = 0;
static Xmsl_UsbDeviceNotifyCb g_pfnUsbNotify = NULL;
static void *g_pvUsbUserData = NULL;
static char g_aszRegisteredTx[USB_ADDRESS_COUNT_MAX][USB_ADDRESS_SIZE];
static uint32_t g_uiRegisteredTxCount = 0;
static char g_szUsbFocus[USB_ADDRESS_SIZE] = LOCAL_ADDRESS;
static int32_t g_bLocalFocus = 0;
static uint32_t g_auiHotkeys[64];
static uint32_t g_uiHotkeyCount = 0;

static int FindAddress(char (*paszAddresses)[USB_ADDRESS_SIZE], uint32_t uiCount, const char *szAddress)
{
    for (uint32_t i = 0; i < uiCount; i++)
        if (strcmp(paszAddresses[i], szAddress) == 0)
            return (int)i;
    return -1;
}

/* adds (bAdd) or removes an address of a list, keeping the others in order */
static void SetAddress(char (*paszAddresses)[USB_ADDRESS_SIZE], uint32_t *puiCount, const char *szAddress, int32_t bAdd)
{
    int iIndex = FindAddress(paszAddresses, *puiCount, szAddress);
    if (bAdd && iIndex < 0 && *puiCount < USB_ADDRESS_COUNT_MAX)
        snprintf(paszAddresses[(*puiCount)++], USB_ADDRESS_SIZE, "%s", szAddress);
    else if (!bAdd && iIndex >= 0)
        memmove(paszAddresses[iIndex], paszAddresses[iIndex + 1], (--*puiCount - iIndex) * (size_t)USB_ADDRESS_SIZE);
}

static UsbDevice *FindUsbDevice(const char *szBusId)
{
    for (uint32_t i = 0; szBusId != NULL && i < g_uiUsbDeviceCount; i++)
        if (strcmp(g_aoUsbDevices[i].szBusId, szBusId) == 0)
            return &g_aoUsbDevices[i];
    return NULL;
}

static void ReportUsbDevice(UsbDevice *poDevice, uint32_t eState, const char *szAddress)
{
    poDevice->eReportedState = eState;
    if (szAddress != poDevice->szReportedAddr)
        snprintf(poDevice->szReportedAddr, USB_ADDRESS_SIZE, "%s", szAddress);
    if (g_pfnUsbNotify != NULL)
        g_pfnUsbNotify(poDevice->szBusId, eState, szAddress, poDevice->eType, poDevice->uiClass, poDevice->uiDeviceId,
                       poDevice->szVendorName, poDevice->szProductName, poDevice->szSerialNumber, g_pvUsbUserData);
}

/* tells each device whose state or address is not the one last told (all of them with bAll); its
 * callers hold the events' lock */
static void UpdateUsbDevices(int32_t bAll)
{
    for (uint32_t i = 0; i < g_uiUsbDeviceCount; i++)
    {
        UsbDevice *poDevice = &g_aoUsbDevices[i];
        const char *szAddress = LOCAL_ADDRESS;
        if (poDevice->eRule == USB_RULE_FOLLOW || poDevice->eRule == USB_RULE_DEFAULT)
            szAddress = g_bLocalFocus ? LOCAL_ADDRESS : g_szUsbFocus;
        else if (poDevice->eRule == USB_RULE_ATTACH)
            szAddress = poDevice->szRuleAddr;
        if (FindAddress(g_aszRegisteredTx, g_uiRegisteredTxCount, szAddress) < 0 ||
            FindAddress(poDevice->aszExcludedAddr, poDevice->uiExcludedCount, szAddress) >= 0 ||
            FindAddress(poDevice->aszExcludedAddr, poDevice->uiExcludedCount, LOCAL_ADDRESS) >= 0)
            szAddress = LOCAL_ADDRESS;
        uint32_t eState = poDevice->eRule == USB_RULE_DETACH ? USB_STATE_DETACHED :
                          poDevice->eRule == USB_RULE_VIRTUALIZE ? USB_STATE_VIRTUALIZED : USB_STATE_ATTACHED;
        if (bAll || eState != poDevice->eReportedState || strcmp(szAddress, poDevice->szReportedAddr) != 0)
            ReportUsbDevice(poDevice, eState, eState == USB_STATE_DETACHED ? "" : szAddress);
    }
}

int32_t Xmsl_RxUsb_IsAvailable(void) { return 1; }
int Xmsl_RxUsb_Enable(void *hSession, Xmsl_UsbDeviceNotifyCb pfnNotify, void *pvUserData)
{
    (void)hSession;
    pthread_mutex_lock(&g_oEventLock);
    g_pfnUsbNotify = pfnNotify;
    g_pvUsbUserData = pvUserData;
    UpdateUsbDevices(1);
    pthread_mutex_unlock(&g_oEventLock);
    return XMSL_OK;
}
int Xmsl_RxUsb_Disable(void *hSession)
{
    (void)hSession;
    pthread_mutex_lock(&g_oEventLock);
    g_pfnUsbNotify = NULL;
    pthread_mutex_unlock(&g_oEventLock);
    return XMSL_OK;
}
int Xmsl_RxUsb_RegisterTx(void *hSession, const char *szTxIpAddr, int32_t bRegister)
{
    (void)hSession;
    if (szTxIpAddr == NULL)
        return XMSL_FAIL_BAD_PARAMETER;
    pthread_mutex_lock(&g_oEventLock);
    SetAddress(g_aszRegisteredTx, &g_uiRegisteredTxCount, szTxIpAddr, bRegister);
    UpdateUsbDevices(0);
    pthread_mutex_unlock(&g_oEventLock);
    return XMSL_OK;
}
int Xmsl_RxUsb_SetHotkeys(void *hSession, const uint32_t *pauiHotkeys, uint32_t uiCount)
{
    (void)hSession;
    if (uiCount > sizeof(g_auiHotkeys) / sizeof(g_auiHotkeys[0]) || (pauiHotkeys == NULL && uiCount > 0))
        return XMSL_FAIL_BAD_PARAMETER;
    pthread_mutex_lock(&g_oEventLock);
    memcpy(g_auiHotkeys, pauiHotkeys, uiCount * sizeof(uint32_t));
    g_uiHotkeyCount = uiCount;
    pthread_mutex_unlock(&g_oEventLock);
    return XMSL_OK;
}
/* a new focus is told as the library tells it (XmslEvent_SelectUsbFocus), and the devices follow it */
int Xmsl_RxUsb_SetTxFocus(void *hSession, const char *szTxIpAddr)
{
    (void)hSession;
    if (szTxIpAddr == NULL)
        return XMSL_FAIL_BAD_PARAMETER;
    pthread_mutex_lock(&g_oEventLock);
    if (strcmp(g_szUsbFocus, szTxIpAddr) != 0)
    {
        struct { char szServerIpAddr[64]; } oEvent;
        snprintf(g_szUsbFocus, USB_ADDRESS_SIZE, "%s", szTxIpAddr);
        snprintf(oEvent.szServerIpAddr, sizeof(oEvent.szServerIpAddr), "%s", szTxIpAddr);
        NotifyEvent(23, &oEvent);
        UpdateUsbDevices(0);
    }
    pthread_mutex_unlock(&g_oEventLock);
    return XMSL_OK;
}
int Xmsl_RxUsb_EnableLocalFocus(void *hSession, int32_t bEnable)
{
    (void)hSession;
    pthread_mutex_lock(&g_oEventLock);
    g_bLocalFocus = bEnable != 0;
    UpdateUsbDevices(0);
    pthread_mutex_unlock(&g_oEventLock);
    return XMSL_OK;
}
int Xmsl_RxUsb_SetFocusLostCursorPos(void *hSession, uint32_t eCursorPos) { (void)hSession; (void)eCursorPos; return XMSL_OK; }
int Xmsl_RxUsb_SetAutoFocus(void *hSession, uint32_t uiMouseLayoutId) { (void)hSession; (void)uiMouseLayoutId; return XMSL_OK; }
int Xmsl_RxUsb_SetMouseRegion(void *hSession, uint32_t uiMouseLayoutId, const char *szTxIpAddr, void *poRegion) { (void)hSession; (void)uiMouseLayoutId; (void)szTxIpAddr; (void)poRegion; return XMSL_OK; }
int Xmsl_RxUsb_ClearMouseLayout(void *hSession, uint32_t uiMouseLayoutId) { (void)hSession; (void)uiMouseLayoutId; return XMSL_OK; }
int Xmsl_RxUsb_PositionateSource(void *hSession, const char *szTxIpAddr, uint32_t uiPort, uint32_t ePosition, uint32_t uiRelativePort, void *poSize) { (void)hSession; (void)szTxIpAddr; (void)uiPort; (void)ePosition; (void)uiRelativePort; (void)poSize; return XMSL_OK; }
int Xmsl_RxUsb_ExcludeUsbDeviceFromTx(void *hSession, const char *szBusId, const char *szAttachAddr, int32_t bExclude)
{
    (void)hSession;
    pthread_mutex_lock(&g_oEventLock);
    UsbDevice *poDevice = FindUsbDevice(szBusId);
    if (poDevice != NULL && szAttachAddr != NULL)
    {
        SetAddress(poDevice->aszExcludedAddr, &poDevice->uiExcludedCount, szAttachAddr, bExclude);
        UpdateUsbDevices(0);
    }
    pthread_mutex_unlock(&g_oEventLock);
    return poDevice != NULL && szAttachAddr != NULL ? XMSL_OK : XMSL_FAIL_BAD_PARAMETER;
}
int Xmsl_RxUsb_SetUsbDeviceAttachRule(void *hSession, uint32_t eRule, const char *szBusId, const char *szAttachAddr)
{
    (void)hSession;
    pthread_mutex_lock(&g_oEventLock);
    UsbDevice *poDevice = FindUsbDevice(szBusId);
    if (poDevice != NULL)
    {
        poDevice->eRule = eRule;
        snprintf(poDevice->szRuleAddr, USB_ADDRESS_SIZE, "%s", szAttachAddr != NULL ? szAttachAddr : LOCAL_ADDRESS);
        UpdateUsbDevices(0);
    }
    pthread_mutex_unlock(&g_oEventLock);
    return poDevice != NULL ? XMSL_OK : XMSL_FAIL_BAD_PARAMETER;
}
int32_t Xmsl_TxUsb_IsAvailable(void) { return 1; }
int Xmsl_TxUsb_Enable(void *hSession) { (void)hSession; return XMSL_OK; }
int Xmsl_TxUsb_Disable(void *hSession) { (void)hSession; return XMSL_OK; }
int Xmsl_TxUsb_RegisterRx(void *hSession, const char *szRxIpAddr, const char *szNetInterface, int32_t bRegister) { (void)hSession; (void)szRxIpAddr; (void)szNetInterface; (void)bRegister; return XMSL_OK; }

/* The unit's physical events, a line each (fields apart by blanks, a field in double quotes may
 * hold blanks; numbers decimal or 0x-hex):
 *   usb plug <bus id> <type> <class> <device id> "<vendor>" "<product>" "<serial>"
 *   usb unplug <bus id>
 *   key <combination>       pressed on the receiver's keyboard: told when the program set it as a hotkey
 *   touch <bus id>          on the plugged digitizer
 *   aout <port> plug|unplug an analog audio output's cable
 *   monitor <video output> plug|unplug
 *   vin <video input> plug|unplug */
static int SplitFields(char *szLine, char **apszFields, int iMaxCount)
{
    int iCount = 0;
    while (iCount < iMaxCount)
    {
        szLine += strspn(szLine, " \t\r\n");
        if (*szLine == '\0')
            break;
        const char *szEnd = (*szLine == '"') ? "\"" : " \t\r\n";
        szLine += (*szLine == '"');
        apszFields[iCount++] = szLine;
        szLine += strcspn(szLine, szEnd);
        if (*szLine != '\0')
            *szLine++ = '\0';
    }
    return iCount;
}

static void HandleEventLine(char *szLine)
{
    char *apszField[9] = { NULL };
    int iCount = SplitFields(szLine, apszField, 9);
    if (iCount < 2)
        return;
    uint32_t uiValue = (uint32_t)strtoul(apszField[1], NULL, 0);
    int32_t bPlugged = iCount > 2 && strcmp(apszField[2], "plug") == 0;
    pthread_mutex_lock(&g_oEventLock);
    UsbDevice *poDevice = iCount > 2 ? FindUsbDevice(apszField[2]) : NULL;
    if (strcmp(apszField[0], "usb") == 0 && strcmp(apszField[1], "plug") == 0 && iCount == 9 && poDevice == NULL && g_uiUsbDeviceCount < USB_DEVICE_COUNT_MAX)
    {
        poDevice = &g_aoUsbDevices[g_uiUsbDeviceCount++];
        memset(poDevice, 0, sizeof(*poDevice));
        snprintf(poDevice->szBusId, sizeof(poDevice->szBusId), "%s", apszField[2]);
        poDevice->eType = (uint32_t)strtoul(apszField[3], NULL, 0);
        poDevice->uiClass = (uint32_t)strtoul(apszField[4], NULL, 0);
        poDevice->uiDeviceId = (uint32_t)strtoul(apszField[5], NULL, 0);
        snprintf(poDevice->szVendorName, sizeof(poDevice->szVendorName), "%s", apszField[6]);
        snprintf(poDevice->szProductName, sizeof(poDevice->szProductName), "%s", apszField[7]);
        snprintf(poDevice->szSerialNumber, sizeof(poDevice->szSerialNumber), "%s", apszField[8]);
        poDevice->eReportedState = USB_STATE_REMOVED;
        UpdateUsbDevices(0);
    }
    else if (strcmp(apszField[0], "usb") == 0 && strcmp(apszField[1], "unplug") == 0 && poDevice != NULL)
    {
        ReportUsbDevice(poDevice, USB_STATE_REMOVED, poDevice->szReportedAddr);
        *poDevice = g_aoUsbDevices[--g_uiUsbDeviceCount];
    }
    else if (strcmp(apszField[0], "key") == 0)
    {
        for (uint32_t i = 0; i < g_uiHotkeyCount; i++)
            if (g_auiHotkeys[i] == uiValue)
            {
                NotifyEvent(24, &uiValue);
                break;
            }
    }
    else if (strcmp(apszField[0], "touch") == 0 && (poDevice = FindUsbDevice(apszField[1])) != NULL)
    {
        struct { char szBusId[32]; } oEvent;
        snprintf(oEvent.szBusId, sizeof(oEvent.szBusId), "%s", poDevice->szBusId);
        NotifyEvent(34, &oEvent);
    }
    else if (iCount == 3 && uiValue < VIDEO_PORT_COUNT && (bPlugged || strcmp(apszField[2], "unplug") == 0))
    {
        struct { uint32_t uiPortIndex; int32_t bPlugged; } oCableEvent = { uiValue, bPlugged };
        struct { int32_t eVoutType; uint32_t uiVoutIndex; int32_t bPlugged; } oMonitorEvent = { 0, uiValue, bPlugged };
        if (strcmp(apszField[0], "aout") == 0)
            NotifyEvent(27, &oCableEvent);
        else if (strcmp(apszField[0], "monitor") == 0)
        {
            g_abMonitorUnplugged[uiValue] = !bPlugged;
            NotifyEvent(14, &oMonitorEvent);
        }
        else if (strcmp(apszField[0], "vin") == 0)
        {
            g_abVinUnplugged[uiValue] = !bPlugged;
            NotifyEvent(26, &oCableEvent);
            if (g_poEventSession != NULL)
                ReportVideoInSignal(g_poEventSession, uiValue);
        }
    }
    pthread_mutex_unlock(&g_oEventLock);
}

/* reads the events' file from its start, then the lines written to it later, as they come */
static void *FollowEvents(void *pvPath)
{
    char szLine[1024];
    size_t uiLength = 0;
    FILE *poFile = NULL;
    struct timespec oWait = { 0, 100 * 1000 * 1000 };
    for (;;)
    {
        if (poFile == NULL)
            poFile = fopen(pvPath, "r");
        if (poFile == NULL || fgets(szLine + uiLength, sizeof(szLine) - uiLength, poFile) == NULL)
        {
            if (poFile != NULL)
                clearerr(poFile);
            nanosleep(&oWait, NULL);
            continue;
        }
        uiLength += strlen(szLine + uiLength);
        if (szLine[uiLength - 1] == '\n' || uiLength == sizeof(szLine) - 1)
        {
            HandleEventLine(szLine);
            uiLength = 0;
        }
    }
    return NULL;
}
