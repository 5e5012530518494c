namespace PerDiem
{
    /// <summary>
    /// The platform's file saver, registered with the DependencyService by the phone head: on
    /// Android it writes the report for data as fileName into the device's Downloads folder.
    /// </summary>
    public interface IDownloader
    {
        void DownloadFile(UseLocationPage data, string fileName);
    }
}
