/*
 * Gives the three process kinds dotted names through Description attributes; None has none.
 */
using System.ComponentModel;

namespace Briraria.Platform.Converter.Types
{
    public enum ConvertProcessName
    {
        None,
        [Description("Converter.Office.PdfXmp")]
        PdfXmp,
        [Description("Converter.Office")]
        Office,
        [Description("Converter.Image")]
        Image
    }
}
