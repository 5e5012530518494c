using System;

namespace PerDiem
{
    /// <summary>
    /// Arguments of a finished download.
    /// </summary>
    public class DownloadEventArgs : EventArgs
    {
    }
}
