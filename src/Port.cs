namespace QuaneRen.Devices
{
    /// <summary>
    /// Порт, через который подключено устройство.
    /// </summary>
    public class Port
    {
        private PortType type; //!< Тип порта.
        private int number; //!< Номер порта (для TCP/IP - номер TCP-порта).
        private string ipAddress; //!< IP-адрес устройства.

        public Port(PortType type, int number, string ipAddress)
        {
            this.type = type;
            this.number = number;
            this.ipAddress = ipAddress;
        }

        public PortType Type
        {
            get
            {
                return type;
            }
        }

        public int Number
        {
            get
            {
                return number;
            }
        }

        public string IPAddress
        {
            get
            {
                return ipAddress;
            }
        }
    }
}
