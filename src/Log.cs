using System;
using System.Diagnostics;

namespace QuaneRen.Globals
{
    /// <summary>
    /// Журнал ошибок.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Записать исключение в журнал.
        /// </summary>
        /// <param name="e">Исключение.</param>
        /// <param name="sender">Объект, в котором оно возникло.</param>
        public static void Write(Exception e, object sender)
        {
            Trace.WriteLine(string.Format("{0}: {1}", sender.GetType().FullName, e));
        }
    }
}
