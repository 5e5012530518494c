using Xamarin.Forms;

namespace PerDiem
{
    /// <summary>
    /// Numeric columns DestinationID and FiscalYear are kept as strings. The ID column has no
    /// property here.
    /// </summary>
    public class PerDiemDestinationZip
    {
        //ID   BIGINT           NOT NULL,
        //DestinationID  BIGINT           ,
        //Zip  CHAR (5)      ,
        //FiscalYear NUMERIC(4)      ,
        //State CHAR (2)      ,
        //PRIMARY KEY (ID)
        public string DestinationID { get; set; }
        public string Zip { get; set; }
        public string FiscalYear { get; set; }
        public string State { get; set; }
    }
}
