using System;
using System.IO;
using System.Windows;

namespace PodosatLogManager
{
    /// <summary>
    /// Shows the program's messages, writes its errors to a log file and keeps the chosen language between runs.
    /// </summary>
    public static class LogManager
    {
        private static readonly object logLock = new object();
        /// <summary>
        /// LocalApplicationData is per user and per machine, so the language and the logs are not
        /// shared between users.
        /// </summary>
        private static readonly string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Cadelio");
        private static readonly string languageFile = Path.Combine(folder, "language.txt");

        /// <summary>
        /// The window that owns the message boxes.
        /// </summary>
        public static Window MainWindow { get; set; }

        /// <summary>
        /// Shows a message, with Yes and No where asked.
        /// </summary>
        public static MessageBoxResult ShowMessageBox(string message, string caption, bool yesNo = false)
        {
            MessageBoxButton buttons = yesNo ? MessageBoxButton.YesNo : MessageBoxButton.OK;
            MessageBoxImage image = yesNo ? MessageBoxImage.Question : MessageBoxImage.Information;
            // The message box gets an owner only from the owner's own thread and while the owner
            // is visible. In every other case the box is shown with no owner.
            if (MainWindow != null && MainWindow.CheckAccess() && MainWindow.IsVisible)
            {
                return MessageBox.Show(MainWindow, message, caption, buttons, image);
            }
            return MessageBox.Show(message, caption, buttons, image);
        }

        /// <summary>
        /// Writes an error to the day's log file, and shows it where asked.
        /// </summary>
        public static void ParseError(Exception ex, string where, bool showError = true)
        {
            // The lock keeps writers in this process from appending to the same file at the same
            // time.
            lock (logLock)
            {
                string logFolder = Path.Combine(folder, "Logs");
                Directory.CreateDirectory(logFolder);
                // There is one file for each local day, named year-month-day. The exception is
                // written with ToString, so one entry can span several lines with its stack trace.
                File.AppendAllText(Path.Combine(logFolder, DateTime.Now.ToString("yyyy-MM-dd") + ".log"), DateTime.Now.ToString("HH:mm:ss") + " [" + where + "] " + ex + Environment.NewLine);
            }
            // The box is shown outside the lock, so a message waiting for the user does not hold
            // up other writers.
            if (showError)
            {
                ShowMessageBox(ex.Message, "Cadélio");
            }
        }

        /// <summary>
        /// The language chosen at the last login, null before the first.
        /// </summary>
        public static string ReadCurrentLanguage()
        {
            // Trim drops a trailing newline. An empty file gives an empty string, not null.
            return File.Exists(languageFile) ? File.ReadAllText(languageFile).Trim() : null;
        }

        public static void WriteCurrentLanguage(string lang)
        {
            // WriteAllText does not create missing folders, so the folder is created first.
            Directory.CreateDirectory(folder);
            File.WriteAllText(languageFile, lang);
        }
    }
}
