/*
 * Record holding network readings: availability, the Wifi link, drop timestamps, gateway and DNS
 * timings, gateway loss and an online flag.
 */
namespace Vitals.Core.Model;

/// <summary>Wifi link, drop events, and connectivity probes.</summary>
public sealed record NetworkData
{
    public bool Available { get; set; }
    public WifiLink? Wifi { get; set; }
    public int Days { get; set; } = 14;
    public List<DateTime> WifiDrops { get; set; } = new();
    /// <summary>
    /// Nullable, so no gateway time stays null, while the loss percent below defaults to zero.
    /// </summary>
    public int? GatewayMs { get; set; }
    public int GatewayLossPercent { get; set; }
    public int? DnsMs { get; set; }
    public bool Online { get; set; }
}
