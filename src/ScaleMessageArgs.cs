/*
 * Event data that carries one scale message, set in the constructor and read through Message.
 */
using System;

namespace QuaneRen.Devices
{
    /// <summary>
    /// Параметры события "сообщение от весов".
    /// </summary>
    public class ScaleMessageArgs : EventArgs
    {
        private string message; //!< Сообщение.

        public ScaleMessageArgs(string message)
        {
            this.message = message;
        }

        public string Message
        {
            get
            {
                return message;
            }
        }
    }
}
