using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using Vitals.Core.Model;
using Vitals.Core.Rules;

namespace Vitals.Core.Collectors;

/// <summary>
///   Volumes are fact (DriveInfo, no privilege). How the disks are doing comes from the
///   Storage management provider and is the most direct evidence of a sick disk: wear,
///   temperature, and unrecovered read or write errors.
/// </summary>
public sealed class DiskCollector : ICollector
{
    private const string StorageNs = @"root\Microsoft\Windows\Storage";

    public string Name => "Disk";
    public Area Area => Area.Disk;
    public bool PrefersAdmin => true;

    public void Collect(CheckupData data, CollectorContext ctx)
    {
        // If no root can be derived, "C:\" is used. The value only marks which volume is the
        // system one.
        string systemRoot = Path.GetPathRoot(Environment.SystemDirectory) ?? "C:\\";

        // The recovery partition and EFI partition are real volumes with real space in them.
        // They are not working space: a small ESP that is nearly full is fine forever, and a
        // recovery partition is sized to hold its own WinRE image. Only the volumes with a
        // drive letter in the partition map are reported.
        var partitions = PartitionLetters();

        foreach (var d in DriveInfo.GetDrives())
        {
            try
            {
                // IsReady is checked first because reading size or label on a drive that is not
                // ready throws.
                if (d.DriveType != DriveType.Fixed || !d.IsReady) continue;
                // With a null map every fixed, ready volume passes. Letters are compared
                // upper-case on both sides.
                if (partitions is not null && !partitions.Contains(char.ToUpperInvariant(d.Name[0]))) continue;
                data.Disk.Volumes.Add(new VolumeInfo(d.Name, d.VolumeLabel, d.TotalSize, d.AvailableFreeSpace,
                    string.Equals(d.Name, systemRoot, StringComparison.OrdinalIgnoreCase)));
            }
            catch (IOException) { /* drive gone between enumeration and read */ }
            catch (UnauthorizedAccessException) { /* no access to this volume's info */ }
        }

        // Reliability counters are keyed by device id; index them first.
        var counters = new Dictionary<string, ManagementBaseObject>();
        try
        {
            foreach (var c in Wmi.Query(StorageNs, "SELECT * FROM MSFT_StorageReliabilityCounter"))
                counters[Wmi.Get<string>(c, "DeviceId") ?? ""] = c;
        }
        catch (Exception) { /* needs admin; the disk list below says so */ }

        try
        {
            foreach (var d in Wmi.Query(StorageNs, "SELECT * FROM MSFT_PhysicalDisk"))
            {
                string deviceId = Wmi.Get<string>(d, "DeviceId") ?? "";
                // With no matching counter, Reliability stays null rather than being filled with
                // zeros.
                counters.TryGetValue(deviceId, out var counter);

                data.Disk.PhysicalDisks.Add(new PhysicalDiskInfo
                {
                    DeviceId = deviceId,
                    FriendlyName = (Wmi.Get<string>(d, "FriendlyName") ?? "").Trim(),
                    MediaType = MediaTypeName(Wmi.Get<ushort>(d, "MediaType")),
                    BusType = BusTypeName(Wmi.Get<ushort>(d, "BusType")),
                    SizeBytes = (long)Wmi.Get<ulong>(d, "Size"),
                    Health = HealthName(Wmi.Get<ushort>(d, "HealthStatus")),
                    OperationalStatus = ((ushort[]?)d["OperationalStatus"] ?? Array.Empty<ushort>())
                        .Select(OperationalName).ToList(),
                    Reliability = counter is null ? null : new ReliabilityCounters(
                        Int(counter, "Wear"),
                        Int(counter, "Temperature"),
                        Int(counter, "TemperatureMax"),
                        NullableLong(counter, "PowerOnHours"),
                        NullableLong(counter, "ReadErrorsUncorrected"),
                        NullableLong(counter, "WriteErrorsUncorrected"),
                        NullableLong(counter, "StartStopCycleCount")),
                });
            }
        }
        catch (Exception ex) { ctx.Note(Name, $"Disk health unreadable: {ex.Message}"); }

        // Disks listed while no counters were read is taken as the privilege case. With no disks
        // listed, no note is added.
        if (data.Disk.PhysicalDisks.Count > 0 && counters.Count == 0)
            ctx.Note(Name, "Disk wear, temperature and error counters need admin.", needsAdmin: true);
    }

    /// <summary>
    ///   The drive letters in the partition map. The EFI system partition and the recovery
    ///   partition have no drive letter, so they drop out. A second data drive keeps its
    ///   letter and is still reported.
    ///   Null when the partition map cannot be read at all, which leaves the report showing
    ///   every fixed volume rather than none.
    /// </summary>
    internal static HashSet<char>? PartitionLetters()
    {
        try
        {
            var letters = Wmi.Query(StorageNs, "SELECT DriveLetter FROM MSFT_Partition")
                .Select(p => p["DriveLetter"] switch
                {
                    char c    => c,
                    ushort u  => (char)u,
                    _         => '\0'
                })
                .Where(char.IsLetter)
                .Select(char.ToUpperInvariant)
                .ToHashSet();
            // An empty set also returns null, so a map with no letters shows every volume instead
            // of hiding all of them.
            return letters.Count > 0 ? letters : null;
        }
        catch (Exception) { return null; }
    }

    private static int? Int(ManagementBaseObject o, string prop)
    {
        object? v = o[prop];
        // A missing value stays null, so it is not reported as 0.
        return v is null ? null : Convert.ToInt32(v);
    }

    private static long? NullableLong(ManagementBaseObject o, string prop)
    {
        object? v = o[prop];
        return v is null ? null : Convert.ToInt64(v);
    }

    // These strings go into the report. "Unspecified" is kept apart from HDD so that a disk
    // of unknown type is not reported as a spinning one.
    internal static string MediaTypeName(ushort v) => v switch { 3 => "HDD", 4 => "SSD", 5 => "SCM", _ => "Unspecified" };
    /// <summary>
    /// Unmapped health codes become "Unknown", never "Healthy".
    /// </summary>
    internal static string HealthName(ushort v) => v switch { 0 => "Healthy", 1 => "Warning", 2 => "Unhealthy", _ => "Unknown" };

    /// <summary>
    /// Bus codes not listed here are reported as "Other".
    /// </summary>
    internal static string BusTypeName(ushort v) => v switch
    {
        1 => "SCSI", 3 => "ATA", 6 => "FibreChannel", 7 => "USB", 8 => "RAID", 9 => "iSCSI",
        10 => "SAS", 11 => "SATA", 12 => "SD", 13 => "MMC", 15 => "FileBackedVirtual",
        16 => "StorageSpaces", 17 => "NVMe", _ => "Other",
    };

    // Extended Operational Statuses (the ones above 0xD000) matter: "Transient Error" and
    // "Abnormal Latency" are how a struggling disk reports itself while its health still
    // says healthy.
    private static string OperationalName(ushort v) => v switch
    {
        2 => "OK", 3 => "Degraded", 5 => "Predictive Failure", 6 => "Error",
        7 => "Non-Recoverable Error", 10 => "Stopped", 13 => "Lost Communication",
        0xD012 => "Transient Error",
        0xD00D => "Abnormal Latency",
        0xD011 => "Failed Media",
        _ => $"Status {v}",
    };
}
