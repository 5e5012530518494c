namespace PerDiem
{
    /// <summary>
    /// A fiscal year read as text, from a query that names its column FY.
    /// </summary>
    public class FYString
    {
        public string FY { get; set; }
    }
}
