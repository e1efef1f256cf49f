/*
 * One argument's text together with its argument kind.
 */
namespace Briraria.Platform.Converter.Types;

public class ProcessArgument {
    public string Text { get; set; } = default!;

    public ArgumentType argType { get; set; }
}
