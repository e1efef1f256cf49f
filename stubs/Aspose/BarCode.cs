// Stand-in for the commercial Aspose.BarCode library (skeleton; filled in by the stand-in issues).
using System.Collections;

namespace Aspose.BarCode
{
    public class License
    {
        public License() { }
        public void SetLicense(string licenseName) => StandIn.Licensing.Refuse("BarCode", licenseName);
    }
}
