using System;
using System.IO;
using PerDiem.Services;
using TextDevice;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PerDiem.Host
{
    /// <summary>
    /// Does a phone head's part: registers the platform services, copies in the bundled database
    /// when the device has none yet, and starts the app on the stand-in phone.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            DependencyService.Register<IAnalyticsService, AnalyticsService>();
            DependencyService.Register<IDownloader, Downloader>();
            string dbPath = Path.Combine(FileSystem.AppDataDirectory, "PerDiem.db");
            if (!File.Exists(dbPath))
            {
                CreateDatabase(dbPath);
            }
            Phone.Run(() => new App(dbPath), Console.In);
        }

        /// <summary>
        /// Builds the database at dbPath from the bundled script PerDiem.Resources.PerDiem.sql.
        /// </summary>
        public static void CreateDatabase(string dbPath)
        {
            using (var reader = new StreamReader(typeof(App).Assembly.GetManifestResourceStream("PerDiem.Resources.PerDiem.sql")))
            using (var connection = new SQLite.SQLiteConnection(dbPath))
            {
                if (SQLitePCL.raw.sqlite3_exec(connection.Handle, reader.ReadToEnd()) != SQLitePCL.raw.SQLITE_OK)
                {
                    throw new InvalidOperationException(SQLitePCL.raw.sqlite3_errmsg(connection.Handle).utf8_to_string());
                }
            }
        }
    }

    /// <summary>
    /// The platform's file saver: writes the report into the device's Downloads folder through
    /// the PDFGenerate method that matches the file name.
    /// </summary>
    public sealed class Downloader : IDownloader
    {
        public void DownloadFile(UseLocationPage data, string fileName)
        {
            string path = Path.Combine(Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, "Downloads")).FullName, fileName);
            PDFGenerate pdfGenerate = new PDFGenerate();
            switch (fileName)
            {
                case "PerDiem_Data_Monthly.pdf":
                    pdfGenerate.GenerateMonthlyDocOnly(path, data);
                    break;
                case "PerDiem_Data_DateRange.pdf":
                    pdfGenerate.GenerateDateRangeDocOnly(path, data);
                    break;
                default:
                    pdfGenerate.GenerateFiscalYearDocOnly(path, data);
                    break;
            }
            Console.WriteLine("DOWNLOAD " + path);
        }
    }
}
