/*
 * Turns the collected security state into antivirus findings: no active protection, a third-party
 * product running alongside Defender, and products with stale signatures. The no-protection
 * finding ends evaluation, so it never appears with the other two. The other two are independent
 * and may both be raised.
 */
using Vitals.Core.Model;

namespace Vitals.Core.Rules;

/// <summary>
/// Current state, not history. Critical only when NOTHING is watching now.
/// </summary>
public sealed class AntivirusRule : IRule
{
    public IEnumerable<Finding> Evaluate(CheckupData d, RuleContext ctx)
    {
        var s = d.Security;
        // Returns nothing only when both the product list and Defender's real-time state are
        // missing, since then there is nothing to judge.
        if (s.Antivirus.Count == 0 && s.DefenderRealTimeOn is null) yield break;

        var active = s.Antivirus.Where(a => a.Enabled).ToList();

        if (active.Count == 0)
        {
            // `is not true` treats an unknown (null) Defender state like off, so a list of only
            // disabled products still raises the critical finding. If Defender real-time is on,
            // flow falls through, but with no active products the later checks find nothing.
            if (s.DefenderRealTimeOn is not true)
            {
                yield return ctx.Make("security.no_av", Area.Security, Severity.Critical, Confidence.High,
                    Impact.Large, [], null, s.Antivirus.Select(a => $"{a.Name}: enabled={a.Enabled}"));
                yield break;
            }
        }

        // Defender is recognised by a case-insensitive "Defender" substring in the product name.
        // The remaining names become both the two_av message argument and the reason it fires.
        var others = active.Where(a => !a.Name.Contains("Defender", StringComparison.OrdinalIgnoreCase)).Select(a => a.Name).ToList();
        if (others.Count > 0 && s.DefenderRealTimeOn is true &&
            active.Any(a => a.Name.Contains("Defender", StringComparison.OrdinalIgnoreCase)))
        {
            yield return ctx.Make("security.two_av", Area.Security, Severity.Low, Confidence.Medium,
                Impact.Noticeable, [string.Join(", ", others)], null,
                active.Select(a => $"{a.Name}: real-time on").Append("Defender: RealTimeProtectionEnabled = true"));
        }

        var outdated = active.Where(a => !a.UpToDate).Select(a => a.Name).ToList();
        // Defender's signature age adds a separate staleness signal. At age 8 with Defender active
        // but reported up to date, "Microsoft Defender" is appended. Age 7 or a null age adds
        // nothing. The name check keeps Defender from being listed twice.
        if (active.Any(a => a.Name.Contains("Defender", StringComparison.OrdinalIgnoreCase)) &&
            s.DefenderSignatureAgeDays is > 7 && !outdated.Any(n => n.Contains("Defender", StringComparison.OrdinalIgnoreCase)))
            outdated.Add("Microsoft Defender");

        if (outdated.Count > 0)
        {
            yield return ctx.Make("security.av_outdated", Area.Security, Severity.Medium, Confidence.High,
                Impact.Noticeable, [string.Join(", ", outdated)], null,
                [$"Defender signature age: {s.DefenderSignatureAgeDays} day(s)"]);
        }
    }
}
