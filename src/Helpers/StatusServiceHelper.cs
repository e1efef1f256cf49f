using System.Text.RegularExpressions;

namespace Briraria.Platform.Converter.Helpers;

/// <summary>
///     Вспомогательный класс для анализа состояния сервиса
/// </summary>
public static class StatusServiceHelper
{
    /// <summary>
    ///     Регулярное выражение для выделения ключа и значения из строки файла состояния
    /// </summary>
    private static Regex _lifeInfoRegex = new Regex(@"^(\w+)\s*\((.+)\)$", RegexOptions.Compiled);

    /// <summary>
    ///     Словарь, в котором хранится информация о состоянии сервиса
    /// </summary>
    private static Dictionary<string, string> lifeInfo;

    /// <summary>
    ///     Анализ, запущен ли сервис
    /// </summary>
    public static bool IsAlive
    {
        get
        {
            string strDateTicks;
            long ticks;
            // With no ticks entry, or with ticks that do not parse, the service counts as not
            // alive. UpdateLifeInfo must run first, or lifeInfo is null.
            if (!lifeInfo.TryGetValue("date_ticks", out strDateTicks) || !long.TryParse(strDateTicks, out ticks))
                return false;
            string strDiffDate;
            // "dif_date" is an offset in ticks added to the stored time; when it is absent, 0 is
            // used.
            if (!lifeInfo.TryGetValue("dif_date", out strDiffDate))
                strDiffDate = 0.ToString();
            var date = DateTime.Now;
            // Example: a pulse stamp 30 seconds ago gives diff = 30, which is alive; one 60
            // seconds ago or more is not. Local time is used.
            var diff = date.Subtract(new DateTime(ticks).AddTicks(long.Parse(strDiffDate))).TotalSeconds;
            // A non-numeric "dif_date" throws at long.Parse above.
            return diff < 60;
        }
    }

    /// <summary>
    ///     Метод обновления данных о состоянии сервиса из файла пульса
    /// </summary>
    public static void UpdateLifeInfo(string outputDir)
    {
        try
        {
            // The dictionary is reset first, so a missing or unreadable file leaves it empty and
            // IsAlive false, not stale. Any error is swallowed.
            lifeInfo = new Dictionary<string, string>();
            var fileName = Path.Combine(outputDir, "pulse.txt");
            if (!File.Exists(fileName))
                return;
            var lines = File.ReadAllLines(fileName);
            foreach (var line in lines)
            {
                // Each line has the form key(value), for example "date_ticks(638000000000000000)";
                // lines that do not match are skipped.
                var match = _lifeInfoRegex.Match(line);
                if (!match.Success)
                    continue;
                // When a key repeats, the later line wins.
                lifeInfo[match.Groups[1].Value] = match.Groups[2].Value;
            }
        }
        catch (Exception)
        {
        }
    }
}
