namespace QuaneRen.Devices
{
    /// <summary>
    /// Устройство, которое загружает QuaneRen.
    /// </summary>
    public interface IDevice
    {
        /// <summary>
        /// ProgID.
        /// </summary>
        string DeviceName { get; }

        /// <summary>
        /// Описание устройства.
        /// </summary>
        string DeviceFriendlyName { get; }

        /// <summary>
        /// Устройство по умолчанию.
        /// </summary>
        Port DefaultPort { get; }

        /// <summary>
        /// Поддерживаемые прибором типы портов.
        /// </summary>
        PortType[] PortTypes { get; }

        /// <summary>
        /// Параметры.
        /// </summary>
        Parameter[] Parameters { get; set; }

        /// <summary>
        /// Перечень параметров устройства.
        /// </summary>
        /// <param name="portType">Тип порта.</param>
        Parameter[] GetParameters(PortType portType);

        /// <summary>
        /// Параметры по умолчанию.
        /// </summary>
        /// <param name="portType">Тип порта.</param>
        Parameter[] GetDefaultParameters(PortType portType);

        /// <summary>
        /// Поддерживается ли данный тип порта?
        /// </summary>
        /// <param name="portType">Тип порта для проверки.</param>
        bool IsPortSupported(PortType portType);

        /// <summary>
        /// Открытие устройства.
        /// </summary>
        /// <param name="port">Порт.</param>
        void Open(Port port);

        /// <summary>
        /// Закрытие устройства.
        /// </summary>
        void Close();

        /// <summary>
        /// Открыто ли устройство?
        /// </summary>
        bool IsOpened { get; }
    }
}
