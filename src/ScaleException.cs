/*
 * Exception for scale errors. Because it derives from DeviceException, handlers that catch
 * DeviceException, such as Program.Main, also catch it.
 */
using System;

namespace QuaneRen.Devices
{
    /// <summary>
    /// Ошибка работы с весами.
    /// </summary>
    public class ScaleException : DeviceException
    {
        public ScaleException(string message)
            : base(message)
        {
        }

        public ScaleException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
