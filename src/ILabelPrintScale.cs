using System.Data;

namespace QuaneRen.Devices
{
    /// <summary>
    /// Весы с печатью этикеток: каталоги, которые QuaneRen передает на весы.
    /// </summary>
    public interface ILabelPrintScale
    {
        /// <summary>
        /// Сообщения от весов.
        /// </summary>
        event ScaleMessageEventHandler ScaleMessage;

        /// <summary>
        /// Перечень каталогов с артикулами.
        /// </summary>
        string[] NomDirsList { get; }

        /// <summary>
        /// Перечень каталогов с отчетами.
        /// </summary>
        string[] ReportDirsList { get; }

        /// <summary>
        /// Записать данные в каталоге.
        /// </summary>
        /// <param name="record">Строка каталога.</param>
        void WriteDir(DataRow record);

        /// <summary>
        /// Прочитать данные из каталога.
        /// </summary>
        /// <param name="dirName">Имя каталога.</param>
        DataTable ReadDir(string dirName);

        /// <summary>
        /// Поддерживает ли весы данный каталог.
        /// </summary>
        /// <param name="dirName">Имя каталога.</param>
        bool HasDir(string dirName);

        /// <summary>
        /// Удаляет записи в выбранном каталоге.
        /// </summary>
        /// <param name="dirName">Имя каталога.</param>
        void ClearDir(string dirName);

        /// <summary>
        /// Удаляет все данные на устройстве.
        /// </summary>
        void ClearAllDirs();

        /// <summary>
        /// Удалить отчеты.
        /// </summary>
        void ClearReports();
    }
}
