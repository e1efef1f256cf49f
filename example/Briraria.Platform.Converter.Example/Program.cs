// A caller of the library: runs the task pipeline on a letter template, its XML passport and attachments, logging to
// the console. The PDF gets the template's pages, then the attachments'; a DOCX of the filled template is written beside it.
// Usage: <template.docx> <passport.xml> <output.pdf> [attachment.pdf ...] [--clear attachment.pdf ...]
using Briraria.Platform.Converter.Converters.TaskToPdf;
using Briraria.Platform.Converter.Types;
using Microsoft.Extensions.Logging;

if (args.Length < 3)
{
    Console.Error.WriteLine("usage: <template.docx> <passport.xml> <output.pdf> [attachment.pdf ...] [--clear attachment.pdf ...]");
    return 2;
}

var task = new TaskContainer
{
    Input = new InputFiles { InputFile = args[0], InputXmlPassport = args[1] },
    Output = new OutputFiles { OutputPdfFile = args[2], OutputDocxFile = Path.ChangeExtension(args[2], ".docx") }
};
var clear = args.Skip(3).SkipWhile(a => a != "--clear").Skip(1).ToList();
task.AttachFiles.AddRange(args.Skip(3).TakeWhile(a => a != "--clear").Concat(clear));
task.ClearMarkPdfFiles.AddRange(clear);

using var loggerFactory = LoggerFactory.Create(builder => builder.AddSimpleConsole().SetMinimumLevel(LogLevel.Debug));
TaskConverter.Convert(loggerFactory.CreateLogger("Example"), task, true, PdfFormat.Default, PdfVersion.v_1_7, 0);
Console.WriteLine($"written: {task.Output.OutputPdfFile}, {task.Output.OutputDocxFile}");
return 0;
