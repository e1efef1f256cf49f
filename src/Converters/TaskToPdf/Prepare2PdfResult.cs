/*
 * Bundles two counts and four flags into a read-only result; each value is set once by the primary
 * constructor.
 */
namespace Briraria.Platform.Converter.Converters.TaskToPdf;

public class Prepare2PdfResult(
	int signCount,
	int signDateCount,
	bool regNumStamp,
	bool regDateStamp,
	bool regNumDateStamp,
	bool facsimileSign)
{
	/// <summary>
	/// Counts are not range-checked, so zero or negative values pass through unchanged.
	/// </summary>
	public int SignCount { get; } = signCount;

	public int SignDateCount { get; } = signDateCount;
	
	public bool RegNumStamp { get; } = regNumStamp;
	
	public bool RegDateStamp { get; } = regDateStamp;
	
	public bool RegNumDateStamp { get; } = regNumDateStamp;
	
	public bool FacsimileSign { get; } = facsimileSign;
}
