/*
 * Resolves the application's settings folder, a torbetraAnketa subfolder under either the per-user
 * or the all-users application data folder. Any missing directory is created on the way, so
 * callers always get a path that exists.
 */
using System;
using System.IO;

namespace torbetra.Utils
{
    /// <summary>
    /// Конфигурация приложения
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// Возвращает путь к конфигурационным файлам приложения:
        /// C:\Documents and Settings\All Users\Application Data\torbetraAnketa\
        /// </summary>
        /// <returns></returns>
        public static string GetAppPath()
        {
            // ApplicationData is the current user's roaming folder, so this path differs per user,
            // unlike GetCommonAppPath which uses the machine-wide CommonApplicationData.
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (!Directory.Exists(appDataPath))
                Directory.CreateDirectory(appDataPath);

            // CreateDirectory is skipped when the folder exists, so repeated calls return the same
            // path without side effects.
            appDataPath = Path.Combine(appDataPath, "torbetraAnketa");
            if (!Directory.Exists(appDataPath))
                Directory.CreateDirectory(appDataPath);

            return appDataPath;
        }

        public static string GetCommonAppPath()
        {
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (!Directory.Exists(appDataPath))
                Directory.CreateDirectory(appDataPath);

            appDataPath = Path.Combine(appDataPath, "torbetraAnketa");
            if (!Directory.Exists(appDataPath))
                Directory.CreateDirectory(appDataPath);

            return appDataPath;
        }
    }
}
