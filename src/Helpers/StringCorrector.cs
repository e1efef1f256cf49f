/*
 * Deep-copies an object graph by reflection while stripping control characters from every string
 * it meets, for use before XML serialization. CloneAny dispatches on the runtime type: strings go
 * to CorrectString, non-class values are returned unchanged, IList instances are rebuilt item by
 * item, and other classes are copied property by property and then field by field. Every copied
 * value passes through CloneAny again.
 */
using System.Collections;
using System.Reflection;

namespace Briraria.Platform.Converter.Helpers {

    internal static class StringCorrector {

        /// <summary>
        /// Копируем объект с рекурсивным проходом по всем вложенным объектам по ссылкам, очищая все строки от недопустимых символов.
        /// </summary>
        public static object Clone4Serializing(object source, int indent = 0) {
            return CloneAny(source);
        }

        /// <summary>
        /// Creates an empty list of the same runtime type through its parameterless constructor,
        /// then adds each item after cleaning it, keeping the original order.
        /// </summary>
        private static IList CloneList(IList sourceList, int indent = 0) {
            var res = (IList)System.Activator.CreateInstance(sourceList.GetType());
            foreach (Object c in sourceList) {
                res.Add(Clone4Serializing(c, indent));
            }
            return res;
        }

        /// <summary>
        /// Strings are checked before IsClass because string is a class and would otherwise be
        /// copied as a plain object. Value types come back as they are.
        /// </summary>
        private static object CloneAny(object source) {
            if (source == null)
                return source;
            var type = source.GetType();
            if (type == typeof (string))
                return CorrectString(source as string);
            if (!type.IsClass)
                return source;
            if (type.IsClass) {
                var sList = source as IList;
                if (sList != null)
                    return CloneList(sList, 0);
            }
            if (type.IsClass)
                return CloneObject(source);
            return source;
        }

        /// <summary>
        /// The type needs a public parameterless constructor. Only public instance properties that
        /// can be both read and written are copied. A getter that throws, or a null value, leaves
        /// the new object's property at whatever its constructor set.
        /// </summary>
        private static object CloneObject(object source) {
            var type = source.GetType();
            var res = System.Activator.CreateInstance(type);
            var propInfos = type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty)
                                .Where(x => x.CanRead && x.CanWrite)
                                .ToList();
            foreach (var propInfo in propInfos) {

                object propValue = null;
                try {
                    propValue = propInfo.GetValue(source);
                }
                catch {
                }

                if (propValue != null) {
                    if (propInfo.PropertyType.IsArray) {
                        // The copy gets its own array with the items cleaned; the source array
                        // stays as it was.
                        var propArray = (Array)((Array)propValue).Clone();
                        for (int i = 0; i < propArray.Length; i++) {
                            propArray.SetValue(CloneAny(propArray.GetValue(i)), i);
                        }

                        propInfo.SetValue(res, propArray);
                    }
                    else {
                        propValue = CloneAny(propValue);
                        propInfo.SetValue(res, propValue);
                    }
                }
            }

            // Public instance fields are handled the same way after the properties; a null or
            // unreadable field keeps the constructor's value.
            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance)) {
                object fieldValue = null;
                try {
                    fieldValue = field.GetValue(source);
                }
                catch {
                }

                if (fieldValue != null) {
                    field.SetValue(res, CloneAny(fieldValue));
                }
            }
            return res;
        }

        /// <summary>
        /// Keeps line feed (10) and carriage return (13) but drops every other character below 32,
        /// including tab, and then trims. For example, tab, 'A', char 1, 'B', CR, LF becomes "AB"
        /// plus CR LF after filtering, and "AB" after Trim.
        /// </summary>
        private static string CorrectString(string source) {
            if (string.IsNullOrEmpty(source))
                return source;
            return new string(source.Where(x=>CheckChar(x)).ToArray()).Trim();
        }

        private static bool CheckChar(char c) {
            var code = (int)c;
            return code > 31 || code == 13 || code == 10;
        }

    }
}
