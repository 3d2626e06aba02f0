namespace QuaneRen.Devices.Scales.Cas
{
    /// <summary>
    /// Действие в посылке весов.
    /// </summary>
    enum Action : byte
    {
        Read = (byte)'R', //!< Чтение.
        Write = (byte)'W', //!< Запись.
        NoGood = (byte)'N', //!< Отказ весов.
    }
}
