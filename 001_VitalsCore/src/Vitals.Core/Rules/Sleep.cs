using Vitals.Core.Model;

namespace Vitals.Core.Rules;

/// <summary>
/// The night, kept in one place so the rule saying it is busy and the rule
/// naming the cause of a short night cannot disagree about which are the
/// night's.
/// </summary>
public static class Sleep
{
    /// <summary>
    /// The wakes that fall before six in the morning, local time.
    /// </summary>
    public static List<WakeEvent> NightWakes(SleepData s) =>
        s.Wakes.Where(w => w.Time.ToLocalTime().Hour < 6).ToList();
}
