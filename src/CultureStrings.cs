namespace QuaneRen.Devices.Scales.Cas
{
    /// <summary>
    /// Тексты драйвера.
    /// </summary>
    static class CultureStrings
    {
        public const string ArtIdToMuch = "Код артикула больше {0}"; //!< {0} - наибольший код.
        public const string CasLPScaleNativeFriendlyName = "Весы CAS LP - Ethernet"; //!< Описание устройства.
        public const string DataEnd = "Данные закончились"; //!< Код 0x63.
        public const string DataIsNotExit = "Данные не существуют"; //!< Код 0x62.
        public const string DataStuctFail = "Неверная структура данных"; //!< Код 0x61.
        public const string DeviceNotOpen = "Весы не открыты"; //!< Драйвер закрыт.
        public const string DeviceNotOpened = "Соединение с весами не установлено"; //!< Сокет закрыт.
        public const string DirNotSupported = "Каталог {0} не поддерживается весами"; //!< {0} - имя каталога.
        public const string DirectMessageFull = "Память сообщений переполнена"; //!< Код 0x58.
        public const string FixedKeyIdToMuch = "Номер фиксированной клавиши больше {0}"; //!< {0} - наибольший номер.
        public const string FixedKeyPage = "Страница фиксированных клавиш"; //!< Параметр.
        public const string HeaderTailOrCKFail = "Ошибка заголовка, конца посылки или контрольной суммы"; //!< Код 0x54.
        public const string LabelNumber = "Номер этикетки"; //!< Параметр.
        public const string LabelNumberForNoWeigth = "Дополнительный номер этикетки"; //!< Параметр.
        public const string MemoryFull = "Память весов переполнена"; //!< Код 0x59.
        public const string NotConnect = "Нет связи с весами"; //!< Весы не отвечают.
        public const string NumberIsOver = "Номер вне допустимого диапазона"; //!< Код 0x52.
        public const string PacketNotCorrect = "Неверный формат пакета"; //!< Нет CR или неверная контрольная сумма.
        public const string PacketNotRecived = "Ответ весов не получен"; //!< Пустой ответ.
        public const string PortDataCorrupt = "Неверные параметры порта"; //!< Ошибка открытия порта.
        public const string PortTypeCorrupt = "Тип порта не поддерживается"; //!< Порт не TCP/IP.
        public const string Precision = "Точность"; //!< Параметр.
        public const string UnknownDataType = "Неизвестный тип данных"; //!< Код 0x5F.
        public const string UnknownError = "Неизвестная ошибка весов, код "; //!< За ним следует код.
    }
}
