/*
 * Each value is major version times ten plus minor, so 1.7 is 17.
 */
namespace Briraria.Platform.Converter.Types
{
    public enum PdfVersion
    {
        v_1_4 = 14,
        v_1_5 = 15,
        v_1_6 = 16,
        v_1_7 = 17,
        v_2_0 = 20,
    }
}
