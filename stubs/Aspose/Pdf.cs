// Stand-in for the commercial Aspose.Pdf library: its licence check. The rest of the stand-in is in Pdf/.

namespace Aspose.Pdf
{
    public class License
    {
        public License() { }
        public void SetLicense(string licenseName) => StandIn.Licensing.Refuse("Pdf", licenseName);
    }
}
