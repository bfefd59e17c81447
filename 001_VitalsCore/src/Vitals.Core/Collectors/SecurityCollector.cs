using Vitals.Core.Model;
using Vitals.Core.Rules;

namespace Vitals.Core.Collectors;

/// <summary>
/// The antivirus products Windows Security Center knows, and Defender's own real-time
/// protection and signature age.
/// </summary>
public sealed class SecurityCollector : ICollector
{
    public string Name => "Security";
    public Area Area => Area.Security;
    public bool PrefersAdmin => false;

    public void Collect(CheckupData data, CollectorContext ctx)
    {
        SecurityData s = data.Security;

        ctx.Try(Name, "Antivirus products", () =>
        {
            foreach (var av in Wmi.Query(@"root\SecurityCenter2", "SELECT displayName, productState FROM AntiVirusProduct"))
                s.Antivirus.Add(Product(av.Get<string>("displayName") ?? "", av.Get<uint>("productState")));
        });

        ctx.Try(Name, "Defender", () =>
        {
            var mp = Wmi.Query(@"root\Microsoft\Windows\Defender",
                "SELECT RealTimeProtectionEnabled, AntivirusSignatureAge FROM MSFT_MpComputerStatus").FirstOrDefault();
            if (mp is null) return;
            s.DefenderRealTimeOn = mp.Get<bool?>("RealTimeProtectionEnabled");
            s.DefenderSignatureAgeDays = mp.Get<int?>("AntivirusSignatureAge");
        });
    }

    /// <summary>Security Center's productState: bits 12-15 say on (1) or off, bits 4-7 up to date (0) or not.</summary>
    internal static AntivirusProduct Product(string name, uint productState) =>
        new(name, ((productState >> 12) & 0xF) == 1, ((productState >> 4) & 0xF) == 0);
}
