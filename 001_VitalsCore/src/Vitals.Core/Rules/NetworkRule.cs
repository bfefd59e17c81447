using System.Linq;
using Vitals.Core.Model;

namespace Vitals.Core.Rules;

/// <summary>
/// Wi-Fi health: repeated adapter disconnects (WLAN-AutoConfig 8003 in the System log),
/// a faint wireless link, and a lossy line to the router. A rare drop is harmless;
/// only repeated drops fire a finding.
/// </summary>
public sealed class NetworkRule : IRule
{
    public IEnumerable<Finding> Evaluate(CheckupData d, RuleContext ctx)
    {
        NetworkData net = d.Network;

        // 15 drops give Medium and 40 give High. The count check keeps Max() off an empty list,
        // and Latest does not depend on the order used for the ten evidence lines.
        if (net.WifiDrops.Count >= 15)
            yield return ctx.Make("network.drops", Area.Network,
                net.WifiDrops.Count >= 40 ? Severity.High : Severity.Medium,
                Confidence.High, Impact.Noticeable,
                [net.WifiDrops.Count, net.Days, net.Wifi?.Ssid ?? "Wi-Fi"], null,
                net.WifiDrops.Take(10).Select(t => $"{t:yyyy-MM-dd HH:mm} WLAN-AutoConfig 8003"))
                with { Latest = net.WifiDrops.Max() };

        var link = net.Wifi;
        // A null link fails the pattern, so no weak-signal finding is made.
        if (link is { SignalPercent: < 40 })
            yield return ctx.Make("network.weak", Area.Network, Severity.Low, Confidence.Medium, Impact.Noticeable,
                [link.SignalPercent, link.Ssid, link.Band], null,
                [$"{link.Ssid}: signal {link.SignalPercent}%, {link.RxMbps}/{link.TxMbps} Mbps, {link.Band}"]);

        // With the 6 pings named below, two lost is about 33%, so this needs three.
        if (net.GatewayLossPercent >= 34)
            yield return ctx.Make("network.loss", Area.Network, Severity.Medium, Confidence.Medium, Impact.Noticeable,
                [net.GatewayLossPercent], null,
                [$"Router: {net.GatewayMs?.ToString() ?? "-"} ms, {net.GatewayLossPercent}% of 6 pings lost"]);
    }
}
