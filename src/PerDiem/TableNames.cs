namespace PerDiem
{
    /// <summary>
    /// The name column of sqlite_master or of PRAGMA table_info.
    /// </summary>
    public class TableNames
    {
        public string Name { get; set; }
    }
}
