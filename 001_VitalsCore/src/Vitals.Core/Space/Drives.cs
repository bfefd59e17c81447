using Vitals.Core.Collectors;

namespace Vitals.Core.Space;

/// <summary>A local drive from Windows itself: only the fixed drives that carry a partition,
/// so network shares, RAM disks and empty readers stay out of view.</summary>
public sealed record LocalDrive(string Root, string Label, long Total, long Free, bool IsSystem);

/// <summary>
/// Local fixed drives through <see cref="DriveInfo"/>.
/// </summary>
public static class Drives
{
    public static IReadOnlyList<LocalDrive> Local()
    {
        // Falls back to C:\ when the system directory gives no root, so one drive can still be
        // marked as system.
        string sysRoot = Path.GetPathRoot(Environment.SystemDirectory) ?? @"C:\";
        // May be null. The partition filter is then skipped, and every ready fixed drive is
        // listed.
        var partitions = DiskCollector.PartitionLetters();
        var list = new List<LocalDrive>();
        foreach (DriveInfo d in DriveInfo.GetDrives())
        {
            try
            {
                // Reading the sizes of a drive that is not ready throws, so such drives are
                // dropped before any size is read.
                if (d.DriveType != DriveType.Fixed || !d.IsReady)
                {
                    continue;
                }
                // A drive letter that carries no partition is no real drive.
                if (partitions != null && !partitions.Contains(char.ToUpperInvariant(d.Name[0])))
                {
                    continue;
                }
                // d.Name ends in a backslash, such as C:\, so it matches the root form of the
                // system path without trimming.
                list.Add(new LocalDrive(d.Name, d.VolumeLabel, d.TotalSize, d.AvailableFreeSpace,
                    string.Equals(d.Name, sysRoot, StringComparison.OrdinalIgnoreCase)));
            }
            catch (IOException)
            {
                // The drive went away between readiness and use.
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
        // The system drive first, then the rest by letter.
        return [.. list.OrderByDescending(d => d.IsSystem).ThenBy(d => d.Root)];
    }
}
