/* Stand-in for the USB over IP libraries libusbiprx (rx_*) and libusbiptx (tx_*), which are not
 * served by any registry: a plain native library that answers the functions Solnerel.Rx and
 * Solnerel.Tx declare, with handles and success codes; no USB device is ever shared and no
 * event is sent. Built once per library name from this one file. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define ERRCODE_SUCCESS 0

typedef int (*EventCallback)(void *h, void *pPrivate, int uEvent, void *pValue);

typedef struct
{
    EventCallback fCallback;
    void *pPrivate;
    int32_t iEncrypt;
} Handle;

static int Create(void **ph, int32_t iEncrypt)
{
    Handle *poHandle = calloc(1, sizeof(Handle));
    poHandle->iEncrypt = iEncrypt;
    *ph = poHandle;
    return ERRCODE_SUCCESS;
}

static int Init(void *h, EventCallback fCallback, void *pPrivate)
{
    ((Handle *)h)->fCallback = fCallback;
    ((Handle *)h)->pPrivate = pPrivate;
    return ERRCODE_SUCCESS;
}

#ifdef USBIP_RX
static uint32_t EmptyString(uint32_t uiSize, char *sz)
{
    if (sz != NULL && uiSize > 0)
    {
        sz[0] = '\0';
    }
    return 0;
}

int rx_Create(void **phRx, int32_t iEncrypt, int32_t iPointToPoint) { (void)iPointToPoint; return Create(phRx, iEncrypt); }
int rx_Init(void *hRx, EventCallback fCallback, void *pPrivate) { return Init(hRx, fCallback, pPrivate); }
void rx_Destroy(void *hRx) { free(hRx); }
void rx_AllowedTxIP(void *hRx, const char *szTxIP) { (void)hRx; (void)szTxIP; }
int rx_SetContentKey(void *hRx, const uint8_t *pucContentKey, int32_t uiSize, const char *szTxIP) { (void)hRx; (void)pucContentKey; (void)uiSize; (void)szTxIP; return ERRCODE_SUCCESS; }
int rx_SetHotkeys(void *hRx, const uint32_t *puiHotkeys, int32_t uiSize) { (void)hRx; (void)puiHotkeys; (void)uiSize; return ERRCODE_SUCCESS; }
int rx_ShareDevice(void *hRx, const char *szBusId) { (void)hRx; (void)szBusId; return ERRCODE_SUCCESS; }
void rx_UnshareDevice(void *hRx, const char *szBusId) { (void)hRx; (void)szBusId; }
int rx_SelectTx(void *hRx, const char *szTxIP) { (void)hRx; (void)szTxIP; return ERRCODE_SUCCESS; }
int rx_GetDeviceType(void *hRx, const char *szBusId) { (void)hRx; (void)szBusId; return 0; }
int rx_IsDeviceConnected(void *hRx, const char *szBusId) { (void)hRx; (void)szBusId; return -1; /* no device is connected */ }
uint32_t rx_GetDeviceID(void *hRx, const char *szBusId) { (void)hRx; (void)szBusId; return 0; }
uint32_t rx_GetVendorName(void *hRx, const char *szBusId, uint32_t uiSize, char *szVendor) { (void)hRx; (void)szBusId; return EmptyString(uiSize, szVendor); }
uint32_t rx_GetProductName(void *hRx, const char *szBusId, uint32_t uiSize, char *szProduct) { (void)hRx; (void)szBusId; return EmptyString(uiSize, szProduct); }
uint32_t rx_GetSerialNumber(void *hRx, const char *szBusId, uint32_t uiSize, char *szSerial) { (void)hRx; (void)szBusId; return EmptyString(uiSize, szSerial); }
int rx_GetClass(void *hRx, const char *szBusId) { (void)hRx; (void)szBusId; return 0; }
#endif

#ifdef USBIP_TX
int tx_Create(void **phTx, int32_t iEncrypt) { return Create(phTx, iEncrypt); }
int tx_Init(void *hTx, EventCallback fCallback, void *pPrivate) { return Init(hTx, fCallback, pPrivate); }
void tx_Destroy(void *hTx) { free(hTx); }
int tx_LimitBulkBandwidth(void *hTx, uint32_t uiBulkBandwidthLimit) { (void)hTx; (void)uiBulkBandwidthLimit; return ERRCODE_SUCCESS; }
int tx_SetContentKey(void *hTx, const uint8_t *pucContentKey, int32_t uiSize, const char *szTxIP) { (void)hTx; (void)pucContentKey; (void)uiSize; (void)szTxIP; return ERRCODE_SUCCESS; }
int tx_CreateVirtualMouse(void *hTx, const char *szRxIP) { (void)hTx; (void)szRxIP; return ERRCODE_SUCCESS; }
void tx_DestroyVirtualMouse(void *hTx, const char *szRxIP) { (void)hTx; (void)szRxIP; }
int tx_CreateVirtualKeyboard(void *hTx, const char *szRxIP) { (void)hTx; (void)szRxIP; return ERRCODE_SUCCESS; }
void tx_DestroyVirtualKeyboard(void *hTx, const char *szRxIP) { (void)hTx; (void)szRxIP; }
int tx_AttachDevice(void *hTx, const char *szRxIP, const char *szRxBusId) { (void)hTx; (void)szRxIP; (void)szRxBusId; return ERRCODE_SUCCESS; }
void tx_DetachDevice(void *hTx, const char *szRxIP, const char *szRxBusId) { (void)hTx; (void)szRxIP; (void)szRxBusId; }
#endif
