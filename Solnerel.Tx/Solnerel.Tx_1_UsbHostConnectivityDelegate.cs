namespace Solnerel.Tx
{
    /// <summary>
    /// Define a delegate to invoke when USB Host availability changes;
    /// <param name="isUsbHostPlugged">true - the host is ready, false - the host is not available.</param>
    /// </summary>
    public delegate void UsbHostConnectivityDelegate( bool isUsbHostPlugged );
}
