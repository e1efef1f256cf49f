namespace Briraria.Platform.Converter.Interfaces.Converters;

/// <summary>
/// Все преобразования фасада AsposeConvertersService.
/// </summary>
public interface IAsposeConvertersService : IAsposeExcelConverter, IAsposeHtmlConverter, IAsposeImageConverter,
    IAsposePowerPointConverter, IAsposeWordConverter, ITaskConverters
{
}
