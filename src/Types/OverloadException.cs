/*
 * Exception type for overload conditions, carrying only a message.
 */
namespace Briraria.Platform.Converter.Types;

public class OverloadException : Exception {
    public OverloadException(string message) : base(message) { }
}
