/*
 * Result of one process run: success flag, file name, arguments and duration text.
 */
namespace Briraria.Platform.Converter.Types;

public class ProcessInfo {
    public bool Success { get; set; }
    public string FileName { get; set; } = default!;

    public ProcessArgument[] Arguments { get; set; }

    public string Duration { get; set; } = default!;
}
