namespace Briraria.Platform.Converter.Interfaces;

/// <summary>
/// Все преобразования фасада ConverterService.
/// </summary>
public interface IConverterService : IExcelService, IImageService, IMarkupService, IPdfService, IWordService
{
}
