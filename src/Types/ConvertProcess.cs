/*
 * Describes one conversion process step as an XML-serializable list of arguments. The Append
 * methods add either bare parameter markers such as "-input" or typed file arguments, in call
 * order. GetOutputs later collects the destination file names. ConvertArgument maps each argument
 * kind to the text stored in its argumentType attribute.
 */
using System.Xml.Serialization;

namespace Briraria.Platform.Converter.Types;

[Serializable]
public class ConvertProcess {
    /// <summary>
    /// Not serialized, so after XML deserialization this holds its default value and only
    /// ProcessFileName survives.
    /// </summary>
    [XmlIgnore] public ConvertProcessName ProcessType;

    public string ProcessFileName;

    [XmlArrayItem(ElementName = "Argument")]
    public List<ConvertArgument> Arguments = new List<ConvertArgument>();

    public ConvertProcess() { }

    /// <summary>
    /// The file name comes from the enum's Description attribute, or from the member name if there
    /// is none.
    /// </summary>
    public ConvertProcess(ConvertProcessName name) {
        ProcessType = name;
        ProcessFileName = name.GetDescription();
    }

    /// <summary>
    /// ProcessType stays at its default here.
    /// </summary>
    public ConvertProcess(string name) {
        ProcessFileName = name;
    }

    /// <summary>
    /// Matches on Type, which is not serialized, so only arguments whose Type was set in memory
    /// count.
    /// </summary>
    public string[] GetOutputs() =>
        Arguments
            .Where(a => a.Type == ConvertArgumentType.Output)
            .Select(a => a.FileName)
            .ToArray();

    /// <summary>
    /// Marker and file calls are meant to be paired in order. For example, AppendInputParam then
    /// AppendInput("a.docx") gives [parameter "-input", source "a.docx"].
    /// </summary>
    public void AppendOutputParam() => AppendArg("-output");

    public void AppendOutput(string fileName) => AppendArg(ConvertArgumentType.Output, fileName);

    public void AppendAttachParam() => AppendArg("-attach");

    public void AppendAttach(string fileName) => AppendArg(ConvertArgumentType.Attach, fileName);

    public void AppendInputParam() => AppendArg("-input");

    public void AppendInput(string fileName) => AppendArg(ConvertArgumentType.Input, fileName);

    public void AppendIgnoreParam() => AppendArg("-ignore");

    private void AppendArg(string paramName) {
        Arguments.Add(new ConvertArgument(paramName));
    }

    public void AppendClearParam() {
        AppendArg("-clear");
    }

    private void AppendArg(ConvertArgumentType type, string fileName) {
        Arguments.Add(new ConvertArgument(type, fileName));
    }
}

[Serializable]
public class ConvertArgument {
    [XmlIgnore] public ConvertArgumentType Type;

    [XmlAttribute(AttributeName = "argumentType")]
    public string ArgumentType;

    /// <summary>
    /// Holds the file name for file arguments, or the flag text for parameter markers.
    /// </summary>
    [XmlText] public string FileName;

    public ConvertArgument() { }

    /// <summary>
    /// Input and Attach both map to "source", and Output maps to "destination". Any other type
    /// leaves ArgumentType null.
    /// </summary>
    public ConvertArgument(ConvertArgumentType type, string value) {
        Type = type;
        switch (type) {
            case ConvertArgumentType.Input:
                ArgumentType = "source";
                break;
            case ConvertArgumentType.Output:
                ArgumentType = "destination";
                break;
            case ConvertArgumentType.Attach:
                ArgumentType = "source";
                break;
        }

        FileName = value;
    }

    /// <summary>
    /// Parameter markers leave Type at its default.
    /// </summary>
    public ConvertArgument(string paramName) {
        ArgumentType = "parameter";
        FileName = paramName;
    }
}
