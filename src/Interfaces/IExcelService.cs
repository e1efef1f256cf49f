/*
 * Contract for converting XLS to XLSX by file path or stream.
 */
namespace Briraria.Platform.Converter.Interfaces;

public interface IExcelService
{
    void XlsToXlsx(string input, string output);

    Stream XlsToXlsx(Stream input);
}
