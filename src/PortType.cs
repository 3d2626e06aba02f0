namespace QuaneRen.Devices
{
    /// <summary>
    /// Тип порта устройства.
    /// </summary>
    public enum PortType
    {
        TCPIP, //!< Ethernet (TCP/IP).
        RS232, //!< Последовательный порт RS-232.
    }
}
