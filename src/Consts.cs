using System.Text;

namespace QuaneRen.Devices.Scales.Cas
{
    /// <summary>
    /// Преобразования данных для посылок весов.
    /// </summary>
    static class Consts
    {
        private static readonly Encoding encoding; //!< Кодировка весов (Windows-1251).

        static Consts()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            encoding = Encoding.GetEncoding(1251);
        }

        /// <summary>
        /// Число в массив байт, младший байт первым.
        /// </summary>
        /// <param name="value">Число.</param>
        /// <param name="length">Количество байт.</param>
        public static byte[] ConvertIntToByteArray(int value, int length)
        {
            byte[] result = new byte[length];

            for (int i = 0; i < length; i++)
                result[i] = (byte)(value >> (8 * i));

            return result;
        }

        /// <summary>
        /// Массив байт (младший байт первым) в число.
        /// </summary>
        /// <param name="data">Данные.</param>
        /// <param name="start">С какого индекса.</param>
        /// <param name="length">Количество байт.</param>
        public static int ConvertByteArrayToInt(byte[] data, int start, int length)
        {
            int result = 0;

            for (int i = length - 1; i >= 0; i--)
                result = (result << 8) | data[start + i];

            return result;
        }

        /// <summary>
        /// Строка в массив байт кодировки Windows-1251, по байту на символ.
        /// </summary>
        /// <param name="value">Строка.</param>
        public static byte[] ConvertStringToByteArray(string value)
        {
            return encoding.GetBytes(value);
        }
    }
}
