/* Stand-in for the hardware library libxmsl (XMSL sessions and modules, Liberatus board calls,
 * XtoEdid helpers, USB over IP driver), which is not served by any registry: a plain native
 * library with no hardware behind it. It answers every function that Solnerel.Device's
 * NativeMethods declares: success codes, the monotonic clock, one device with plain
 * information, sessions and modules as handles. It also answers the board and IP change calls
 * that Utilities.Device declares. Of events it sends only the IP addresses the machine holds
 * when IP change monitoring starts, and on a receiver board a monitor plugged in each output.
 * The board answered is the one of the program that loads it, named by the setting
 * XMSL_STANDIN_BOARD (the library is told nothing else before it is asked for the board):
 * "rx", a receiver board (no video input, two video outputs, microphone and line-in, headphone
 * and line-out), or "tx" (the default), a transmitter board (one video input and output). */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <arpa/inet.h>
#include <ifaddrs.h>
#include <net/if.h>

#define XMSL_OK 0

typedef void (*Xmsl_EventNotifyCb)(void *hSession, int eEventID, void *poEventData, void *pvUserData);
typedef void *Xmsl_UsbDeviceNotifyCb;

typedef struct
{
    Xmsl_EventNotifyCb pfnEventNotify;
    void *pvUserData;
    uint32_t uiDeviceIndex;
} Session;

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
        poDeviceInfo->m_uiVoutCount = 2;
        poDeviceInfo->m_uiOnBoardVoutCount = 2;
        poDeviceInfo->m_uiAinCount = 2;
        poDeviceInfo->m_uiAoutCount = 4;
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

/* A receiver board has a monitor plugged in each video output: it tells so once the session is
 * made, from a thread of its own as the library tells its events (XmslEvent_MonitorHotPlugDetected),
 * for each output port, the analog ones (no monitor) first: the receiver counts a board with more
 * than two audio outputs as one with four video outputs, and waits for an event on each. */
static void *ReportMonitorsPlugged(void *pvSession)
{
    Session *poSession = pvSession;
    Xmsl_DeviceInfo oDeviceInfo;
    Xmsl_GetDeviceInfo(poSession->uiDeviceIndex, &oDeviceInfo);
    for (uint32_t uiVoutIndex = oDeviceInfo.m_uiAoutCount; uiVoutIndex-- > 0;)
    {
        struct { int32_t m_eVoutType; uint32_t m_uiVoutIndex; int32_t m_bPlugged; } oEvent = { 0, uiVoutIndex, uiVoutIndex < oDeviceInfo.m_uiVoutCount };
        poSession->pfnEventNotify(poSession, 14, &oEvent, poSession->pvUserData);
    }
    return NULL;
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
    *phSession = poSession;
    pthread_t oThread;
    if (IsReceiverBoard() && pfnEventNotify != NULL && pthread_create(&oThread, NULL, ReportMonitorsPlugged, poSession) == 0)
        pthread_detach(oThread);
    return XMSL_OK;
}

int Xmsl_DestroySession(void *hSession) { free(hSession); return XMSL_OK; }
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
int Xmsl_GetAudioVolume(void *hSession, int32_t bInput, uint32_t uiPortIndex, void *poVolumeInfo) { (void)hSession; (void)bInput; (void)uiPortIndex; (void)poVolumeInfo; return XMSL_OK; }
int Xmsl_SetAudioVolume(void *hSession, int32_t bInput, uint32_t uiPortIndex, uint32_t uiVolume) { (void)hSession; (void)bInput; (void)uiPortIndex; (void)uiVolume; return XMSL_OK; }
int Xmsl_MuteAudio(void *hSession, int32_t bInput, uint32_t uiPortIndex, int32_t bMute) { (void)hSession; (void)bInput; (void)uiPortIndex; (void)bMute; return XMSL_OK; }
int Xmsl_GetMonitorInfo(void *hSession, void *poVoutId, void *poMonitorInfo) { (void)hSession; (void)poVoutId; (void)poMonitorInfo; return XMSL_OK; }
int Xmsl_GetMonitorEdid(void *hSession, void *poVoutId, int32_t bOverride, uint32_t uiEdidSize, uint8_t *pauiEdid)
{
    (void)hSession; (void)poVoutId; (void)bOverride;
    memset(pauiEdid, 0, uiEdidSize);
    return XMSL_OK;
}
int Xmsl_GetNearestVideoParam(void *hSession, void *poVoutId, void *poVideoMode, void *poVideoParameters) { (void)hSession; (void)poVoutId; (void)poVideoMode; (void)poVideoParameters; return XMSL_OK; }
int Xmsl_SetKsvLink(void *hSession, uint32_t uiRxInputIndex, const char *szTxAddress, uint32_t uiTxOutputIndex, int32_t bLink) { (void)hSession; (void)uiRxInputIndex; (void)szTxAddress; (void)uiTxOutputIndex; (void)bLink; return XMSL_OK; }
int Xmsl_SyncDeviceClockClient(void *hSession, uint32_t uiPortIndex, uint32_t uiFlags, const char *szServerHost, uint32_t uiServerPort) { (void)hSession; (void)uiPortIndex; (void)uiFlags; (void)szServerHost; (void)uiServerPort; return XMSL_OK; }
int Xmsl_AddNetBondingArpTarget(void *hSession, const char *szIpAddress) { (void)hSession; (void)szIpAddress; return XMSL_OK; }
int Xmsl_RemoveNetBondingArpTarget(void *hSession, const char *szIpAddress) { (void)hSession; (void)szIpAddress; return XMSL_OK; }

int Liberatus_Load(void) { return XMSL_OK; }
int Liberatus_UnLoad(void) { return XMSL_OK; }
uint32_t Liberatus_GetDeviceCount(void) { return 1; }
void *Liberatus_GetDevice(uint32_t uiIndex) { return uiIndex < Liberatus_GetDeviceCount() ? (void *)&g_iBoard : NULL; }
int LBoard_CustomCall(void *hDevice, int eCallId, void *pvIn, uint32_t uiInSize, void *pvOut, uint32_t uiOutSize)
{
    (void)hDevice; (void)eCallId; (void)pvIn; (void)uiInSize;
    if (pvOut != NULL)
    {
        memset(pvOut, 0, uiOutSize);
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

/* Modules */

int Xmsl_CreateModule(void *hSession, void *poParam, uint64_t *phModule)
{
    (void)poParam;
    if (hSession == NULL)
    {
        *phModule = 0;
        return 2;
    }
    *phModule = __atomic_add_fetch(&g_uiNextModuleHandle, 1, __ATOMIC_SEQ_CST);
    return XMSL_OK;
}
int Xmsl_DestroyModule(uint64_t hModule) { (void)hModule; return XMSL_OK; }
int Xmsl_ConnectModule(uint64_t hSource, uint64_t hDestination, uint32_t uiPortIndex, void *poLinkParam, void *pvReserved) { (void)hSource; (void)hDestination; (void)uiPortIndex; (void)poLinkParam; (void)pvReserved; return XMSL_OK; }
int Xmsl_DisconnectModule(uint64_t hSource, uint64_t hDestination, uint32_t uiPortIndex) { (void)hSource; (void)hDestination; (void)uiPortIndex; return XMSL_OK; }
int Xmsl_SetModuleParamEx(uint64_t hModule, void *poParamEx) { (void)hModule; (void)poParamEx; return XMSL_OK; }
int Xmsl_StartSource(uint64_t hModule) { (void)hModule; return XMSL_OK; }
int Xmsl_StopSource(uint64_t hModule) { (void)hModule; return XMSL_OK; }
int Xmsl_PauseModule(uint64_t hModule, int32_t bPause) { (void)hModule; (void)bPause; return XMSL_OK; }
int Xmsl_GetModuleStats(uint64_t hModule, void *poStats) { (void)hModule; (void)poStats; return XMSL_OK; }
int Xmsl_GetModuleStatsEx(uint64_t hModule, void *poVideoStats, void *poAudioStats) { (void)hModule; (void)poVideoStats; (void)poAudioStats; return XMSL_OK; }
int Xmsl_GetVideoFrameInfo(uint64_t hModule, uint32_t *poFrameSize, uint32_t *poFrameRate, int32_t *pePixelFormat)
{
    (void)hModule;
    /* on a receiver board, the 1080p60 mode of the monitors it reports plugged in */
    poFrameSize[0] = IsReceiverBoard() ? 1920 : 0;
    poFrameSize[1] = IsReceiverBoard() ? 1080 : 0;
    poFrameRate[0] = IsReceiverBoard() ? 60 : 0;
    poFrameRate[1] = 1;
    *pePixelFormat = 0;
    return XMSL_OK;
}
int Xmsl_GetAudioParameters(uint64_t hModule, void *poAudioParameters) { (void)hModule; (void)poAudioParameters; return XMSL_OK; }
int Xmsl_GetDisplayVideoParameters(uint64_t hModule, void *poVideoParameters) { (void)hModule; (void)poVideoParameters; return XMSL_OK; }
int Xmsl_GetNetClientContentInfo(uint64_t hModule, void *poVideoContentInfo, void *poAudioContentInfo) { (void)hModule; (void)poVideoContentInfo; (void)poAudioContentInfo; return XMSL_OK; }
int Xmsl_OverwriteInputParameter(uint64_t hModule, void *paoParam, uint32_t uiCount) { (void)hModule; (void)paoParam; (void)uiCount; return XMSL_OK; }
int Xmsl_SetUserInitData(uint64_t hModule, void *pvUserData, uint32_t uiSize) { (void)hModule; (void)pvUserData; (void)uiSize; return XMSL_OK; }
int Xmsl_WriteNextFrameToImageFile(uint64_t hModule, const char *szFilePath, int eFormat, int32_t bAppend) { (void)hModule; (void)szFilePath; (void)eFormat; (void)bAppend; return XMSL_OK; }
int Xmsl_WriteNextFrameToPngFile(uint64_t hModule, const char *szFilePath) { (void)hModule; (void)szFilePath; return XMSL_OK; }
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
int Xmsl_GetPictureFileSize(const char *szFilePath, uint32_t *poSize) { (void)szFilePath; poSize[0] = poSize[1] = 0; return XMSL_OK; }
int Xmsl_DrawPictureFile(uint64_t hModule, const char *szFilePath, void *poInRect, void *poOutRect, void *poClipRect, int eScaling, int32_t bTransparency) { (void)hModule; (void)szFilePath; (void)poInRect; (void)poOutRect; (void)poClipRect; (void)eScaling; (void)bTransparency; return XMSL_OK; }

/* EDID (XtoEdid) */

void XtoEdid_Load(void) { }
void XtoEdid_Unload(void) { }
int32_t XtoEdid_FilterAndApplyEdid(void *poEdidData, int32_t bApply) { (void)poEdidData; (void)bApply; return 1; }
int32_t XtoEdid_IsAudioSupported(void *poEdidBuffer, int32_t *pbIsAudioPresent) { (void)poEdidBuffer; *pbIsAudioPresent = 0; return 1; }
int32_t XtoEdid_ValidateVidParam(uint32_t uiOutputIndex, void *poVidParam, void *poValidVidParam) { (void)uiOutputIndex; (void)poVidParam; (void)poValidVidParam; return 1; }
void XtoEdid_SetFrameDecimationOption(int32_t bEnable) { (void)bEnable; }

/* USB over IP, receiver and transmitter sides */

int32_t Xmsl_RxUsb_IsAvailable(void) { return 1; }
int Xmsl_RxUsb_Enable(void *hSession, Xmsl_UsbDeviceNotifyCb pfnNotify, void *pvUserData) { (void)hSession; (void)pfnNotify; (void)pvUserData; return XMSL_OK; }
int Xmsl_RxUsb_Disable(void *hSession) { (void)hSession; return XMSL_OK; }
int Xmsl_RxUsb_RegisterTx(void *hSession, const char *szTxIpAddr, int32_t bRegister) { (void)hSession; (void)szTxIpAddr; (void)bRegister; return XMSL_OK; }
int Xmsl_RxUsb_SetHotkeys(void *hSession, const uint32_t *pauiHotkeys, uint32_t uiCount) { (void)hSession; (void)pauiHotkeys; (void)uiCount; return XMSL_OK; }
int Xmsl_RxUsb_SetTxFocus(void *hSession, const char *szTxIpAddr) { (void)hSession; (void)szTxIpAddr; return XMSL_OK; }
int Xmsl_RxUsb_EnableLocalFocus(void *hSession, int32_t bEnable) { (void)hSession; (void)bEnable; return XMSL_OK; }
int Xmsl_RxUsb_SetFocusLostCursorPos(void *hSession, uint32_t eCursorPos) { (void)hSession; (void)eCursorPos; return XMSL_OK; }
int Xmsl_RxUsb_SetAutoFocus(void *hSession, uint32_t uiMouseLayoutId) { (void)hSession; (void)uiMouseLayoutId; return XMSL_OK; }
int Xmsl_RxUsb_SetMouseRegion(void *hSession, uint32_t uiMouseLayoutId, const char *szTxIpAddr, void *poRegion) { (void)hSession; (void)uiMouseLayoutId; (void)szTxIpAddr; (void)poRegion; return XMSL_OK; }
int Xmsl_RxUsb_ClearMouseLayout(void *hSession, uint32_t uiMouseLayoutId) { (void)hSession; (void)uiMouseLayoutId; return XMSL_OK; }
int Xmsl_RxUsb_PositionateSource(void *hSession, const char *szTxIpAddr, uint32_t uiPort, uint32_t ePosition, uint32_t uiRelativePort, void *poSize) { (void)hSession; (void)szTxIpAddr; (void)uiPort; (void)ePosition; (void)uiRelativePort; (void)poSize; return XMSL_OK; }
int Xmsl_RxUsb_ExcludeUsbDeviceFromTx(void *hSession, const char *szBusId, const char *szAttachAddr, int32_t bExclude) { (void)hSession; (void)szBusId; (void)szAttachAddr; (void)bExclude; return XMSL_OK; }
int Xmsl_RxUsb_SetUsbDeviceAttachRule(void *hSession, uint32_t eRule, const char *szBusId, const char *szAttachAddr) { (void)hSession; (void)eRule; (void)szBusId; (void)szAttachAddr; return XMSL_OK; }
int32_t Xmsl_TxUsb_IsAvailable(void) { return 1; }
int Xmsl_TxUsb_Enable(void *hSession) { (void)hSession; return XMSL_OK; }
int Xmsl_TxUsb_Disable(void *hSession) { (void)hSession; return XMSL_OK; }
int Xmsl_TxUsb_RegisterRx(void *hSession, const char *szRxIpAddr, const char *szNetInterface, int32_t bRegister) { (void)hSession; (void)szRxIpAddr; (void)szNetInterface; (void)bRegister; return XMSL_OK; }
