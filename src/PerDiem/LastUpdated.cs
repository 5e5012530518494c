// Purpose: GALVIVO website structure to hold results of api/galvivo/lastupdate metadata

namespace PerDiem
{
    /// <summary>
    /// FY must parse as a short and Updated as a DateTime for UpdateDataLaunch.
    /// </summary>
    public class LastUpdated
    {
        public string FY { get; set; }
        public string Updated { get; set; }
    }
}
