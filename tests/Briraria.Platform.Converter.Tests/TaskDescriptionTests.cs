/*
 * Builds a ConvertTaskContainer with three processes, checks the outputs it lists and each
 * process's file name, then round-trips it through XmlSerializationHelper. Each Append*Param call
 * adds a "parameter" argument holding a switch, and the Append* call after it adds the file name.
 * The Image process is given an output with no switch before it and is still listed. The None
 * process adds nothing to the outputs.
 */
using Briraria.Platform.Converter.Helpers;
using Briraria.Platform.Converter.Types;

namespace Briraria.Platform.Converter.Tests;

public class TaskDescriptionTests
{
    [Fact]
    public void TaskContainerRoundTripsThroughXmlAndListsItsOutputs()
    {
        var container = new ConvertTaskContainer("task.xml");
        var office = new ConvertProcess(ConvertProcessName.Office);
        office.AppendInputParam();
        office.AppendInput("in.docx");
        office.AppendOutputParam();
        office.AppendOutput("out.pdf");
        office.AppendAttachParam();
        office.AppendAttach("att.pdf");
        var image = new ConvertProcess(ConvertProcessName.Image);
        image.AppendOutput("out.png");
        container.Process.Add(office);
        container.Process.Add(image);
        container.Process.Add(new ConvertProcess(ConvertProcessName.None));

        Assert.Equal(new[] { "out.pdf", "out.png" }, container.GetOutputs());
        // The process file name is "Converter." plus the kind, except for None, which stays
        // "None".
        Assert.Equal(new[] { "Converter.Office", "Converter.Image", "None" },
            container.Process.Select(p => p.ProcessFileName));

        var xml = XmlSerializationHelper.SerializeToXml(container);
        var back = XmlSerializationHelper.DeserializeFromXml<ConvertTaskContainer>(xml);

        // TaskPath is not written to XML, so the copy read back has none.
        Assert.Null(back.TaskPath);
        var arguments = back.Process[0].Arguments;
        // The input and the attachment are both typed "source"; only the output is "destination".
        Assert.Equal(new[] { "parameter", "source", "parameter", "destination", "parameter", "source" },
            arguments.Select(a => a.ArgumentType));
        Assert.Equal(new[] { "-input", "in.docx", "-output", "out.pdf", "-attach", "att.pdf" },
            arguments.Select(a => a.FileName));
        // The typed kind is not serialized, so a container read back from XML lists no outputs.
        Assert.Empty(back.GetOutputs());
    }
}
