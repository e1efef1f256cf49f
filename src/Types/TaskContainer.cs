/*
 * Input, output and attachment file names for one conversion task. Input, Output and Ignore may be
 * null. Both lists start empty rather than null.
 */
namespace Briraria.Platform.Converter.Types;

[Serializable]
public class TaskContainer {
    public InputFiles? Input { get; set; }

    public OutputFiles? Output { get; set; }
    public string? Ignore { get; set; } = default;

    public List<string> AttachFiles { get; set; } = new List<string>();
    public List<string> ClearMarkPdfFiles { get; set; } = new List<string>();
}

public class InputFiles {
    public string? InputFile { get; set; }
    public string? InputXmlPassport { get; set; }
}

public class OutputFiles {
    public string? OutputDocxFile { get; set; }
    public string? OutputPdfFile { get; set; }
}
