/*
 * Lists two task kinds, each pinned to an explicit integer value.
 */
namespace Briraria.Platform.Converter.Types;

public enum TaskType
{
    /// <summary>
    /// An unset TaskType field defaults to 0, which reads as Auto.
    /// </summary>
    Auto = 0,
    
    DocPrepare2 = 1
}
