using System.Xml.Serialization;

namespace Briraria.Platform.Converter.Types;

///Структура из XMLБудет заполняться в процессе конвертации, в случае падения на каком то этапе.
///Сохраняется результат до ошибки.
[XmlRoot(ElementName = "TaskContainer")]
[Serializable]
public class ConvertTaskContainer {
    /// <summary>
    /// Path of the task file. It is excluded from the XML, so a container read back from XML has it
    /// unset.
    /// </summary>
    [XmlIgnore] public string TaskPath;

    /// <summary>
    /// Callback that loads the conversion inputs. It is not serialized and is never assigned here,
    /// so callers must set it before use.
    /// </summary>
    [XmlIgnore] /// Догрузка входящих объектов конвертации, в зависимости от [TaskFileName]
    public Action<string> LoadInputs;

    /// <summary>
    /// The parameterless constructor leaves this null, so GetOutputs throws unless the list came
    /// from deserialization.
    /// </summary>
    [XmlElement] public List<ConvertProcess> Process;

    /// В базе
    public ConvertTaskContainer() { }

    /// В файле
    public ConvertTaskContainer(string filePath) {
        TaskPath = filePath;
        Process = new List<ConvertProcess>();
    }

    /// <summary>
    /// Flattens every process's output file names in process order. Duplicates are kept.
    /// </summary>
    public string[] GetOutputs() =>
        Process
            .SelectMany(p => p.GetOutputs())
            .ToArray();
}
