// Stand-in for the commercial Aspose.BarCode library: its licence check (the only member the code calls).

namespace Aspose.BarCode
{
    public class License
    {
        public License() { }
        public void SetLicense(string licenseName) => StandIn.Licensing.Refuse("BarCode", licenseName);
    }
}
