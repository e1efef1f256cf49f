/*
 * Returns the text of an enum value's DescriptionAttribute, or the value's name when no attribute
 * is present. The value must be a named member: for an unnamed value, GetField returns null and
 * GetCustomAttribute throws ArgumentNullException.
 */
using System.ComponentModel;
using System.Reflection;

namespace Briraria.Platform.Converter.Types;

public static class EnumExtender {
    public static string GetDescription(this Enum value) =>
        Attribute.GetCustomAttribute(
                value.GetType()
                     .GetField(value.ToString())!,
                typeof(DescriptionAttribute)) is DescriptionAttribute attribute
            ? attribute.Description
            : value.ToString();
}
