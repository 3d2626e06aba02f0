/*
 * Exception for device errors that carries a message and, optionally, the exception that caused
 * it.
 */
using System;

namespace QuaneRen.Devices
{
    /// <summary>
    /// Ошибка работы с устройством.
    /// </summary>
    public class DeviceException : Exception
    {
        public DeviceException(string message)
            : base(message)
        {
        }

        public DeviceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
