/*
 * Names the kinds of command argument, with None as the zero default.
 */
namespace Briraria.Platform.Converter.Types
{
    public enum ArgumentType
    {
        None,
        source,
        destination,
        secondprocessname,
        parameter,
    }
}
