using System;
using System.IO;

namespace CheckReportClient.Classes
{
    /// <summary>
    /// Общие настройки программы
    /// </summary>
    public static class Settings
    {
        #region Свойства
        /// <summary>
        /// Путь к файлу базы данных SQLite: рядом с программой
        /// </summary>
        public static string Location { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CheckReport.db");

        /// <summary>
        /// Организация, от лица которой отправляются отчеты
        /// </summary>
        public static Database.Organization CurrentOrganization { get; set; }
        #endregion
    }
}
