using Xamarin.Forms;

namespace PerDiem
{
    /// <summary>
    /// Every column is kept as a string. The ID column has no property here.
    /// </summary>
    public class PerDiemDestinationZipGALVIVO
    {
        //ID   BIGINT           NOT NULL,
        //DID  BIGINT           ,
        //ZIP  CHAR (5)      ,
        //ST   CHAR (2)      ,
        //PRIMARY KEY (ID)
        public string DID { get; set; }
        public string Zip { get; set; }
        public string ST { get; set; }
    }
}
