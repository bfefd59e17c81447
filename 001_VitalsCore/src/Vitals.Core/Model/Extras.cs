namespace Vitals.Core.Model;

/// <summary>WiFi link as exposed by the native Wi-Fi API.</summary>
public sealed record WifiLink(string Ssid, int SignalPercent, int RxMbps, int TxMbps, string Band);

/// <summary>One case of a sensor (microphone / camera) being used.</summary>
public sealed record SensorUse(string Sensor, string App, DateTime LastUsed, bool InUse);

/// <summary>Sensor-access audit.</summary>
public sealed record PrivacyData
{
    public bool Available { get; set; }
    /// <summary>
    /// Starts empty rather than null, so an empty list alone does not mean Available is true.
    /// </summary>
    public List<SensorUse> Uses { get; set; } = [];
}
