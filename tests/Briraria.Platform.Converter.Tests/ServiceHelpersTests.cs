/*
 * Covers two static helpers. UpdateLifeInfo reads pulse.txt from a given folder and sets the
 * static IsAlive flag from it. The hyphenation dictionary is loaded and then removed, and removing
 * it a second time is rejected.
 */
using Briraria.Platform.Converter.Helpers;

namespace Briraria.Platform.Converter.Tests;

public class ServiceHelpersTests
{
    [Fact]
    public void PulseFileTellsWhetherTheServiceIsAlive()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        try
        {
            // With no pulse.txt in the folder, the service counts as not alive.
            StatusServiceHelper.UpdateLifeInfo(dir);
            Assert.False(StatusServiceHelper.IsAlive);

            var pulse = Path.Combine(dir, "pulse.txt");
            File.WriteAllLines(pulse, new[] { "state(running)", $"date_ticks({DateTime.Now.Ticks})" });
            StatusServiceHelper.UpdateLifeInfo(dir);
            Assert.True(StatusServiceHelper.IsAlive);

            // A date_ticks value five minutes old is too old on its own.
            var old = DateTime.Now.AddMinutes(-5).Ticks;
            File.WriteAllLines(pulse, new[] { $"date_ticks({old})" });
            StatusServiceHelper.UpdateLifeInfo(dir);
            Assert.False(StatusServiceHelper.IsAlive);

            // Adding a dif_date of five minutes widens the allowed age, so the same old stamp
            // counts as alive.
            File.WriteAllLines(pulse, new[] { $"date_ticks({old})", $"dif_date({TimeSpan.FromMinutes(5).Ticks})" });
            StatusServiceHelper.UpdateLifeInfo(dir);
            Assert.True(StatusServiceHelper.IsAlive);

            // A tick value that does not parse as a number leaves IsAlive false rather than
            // throwing.
            File.WriteAllLines(pulse, new[] { "date_ticks(soon)" });
            StatusServiceHelper.UpdateLifeInfo(dir);
            Assert.False(StatusServiceHelper.IsAlive);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void HyphenationDictionaryIsRegisteredAndRemoved()
    {
        HyphenationHelper.LoadHyphenationDictionary();
        HyphenationHelper.UnLoadHyphenationDictionary();
        // Nothing is registered any more, so a second removal is refused.
        Assert.Throws<ArgumentException>(HyphenationHelper.UnLoadHyphenationDictionary);
    }
}
