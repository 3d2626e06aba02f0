namespace QuaneRen.Devices.Scales.Cas
{
    /// <summary>
    /// Каталог весов в посылке.
    /// </summary>
    enum DirName : byte
    {
        PLU = (byte)'L', //!< Артикулы (PLU).
        SpeedKey = (byte)'K', //!< Страницы фиксированных клавиш.
        IndirectMessage = (byte)'M', //!< Дополнительные тексты.
    }
}
