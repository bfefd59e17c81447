using Vitals.Core.Bench;
using Vitals.Core.Space;

namespace Vitals.Tests;

public class SpaceTests
{
    [Fact]
    public void Duplicates_are_only_true_copies_over_one_megabyte()
    {
        using var dir = new TempFolder();
        const int Mb = 1_048_576;
        var a = dir.File("Downloads/video.mp4", Mb + 10);
        var b = dir.File("Documents/copy of video.mp4", Mb + 10);
        var c = dir.File("Pictures/third.mp4", Mb + 10);
        var same = File.ReadAllBytes(a);
        same[^1] ^= 0xFF;
        File.WriteAllBytes(c, same);
        dir.File("small/one.txt", 1000);
        dir.File("small/two.txt", 1000);
        dir.File("Downloads/bin/lib.bin", Mb + 10);
        dir.File("Downloads/tool.dll", Mb + 10);

        var group = Assert.Single(Duplicates.Find([dir.Path]));

        Assert.Equal(new[] { a, b }.Order(), group.Paths.Order());
        Assert.Equal(Mb + 10, group.Wasted);
    }

    [Theory]
    [InlineData("\"C:\\Program Files\\App\\uninst.exe\" /S", "C:\\Program Files\\App\\uninst.exe", "/S")]
    [InlineData("C:\\App\\unins000.exe /SILENT", "C:\\App\\unins000.exe", "/SILENT")]
    [InlineData("MsiExec.exe /I{1234-ABCD}", "msiexec.exe", "/X{1234-ABCD}")]
    public void Uninstall_command_of_each_shape(string uninstall, string program, string arguments) =>
        Assert.Equal((program, arguments), InstalledApps.Command(new InstalledApp("App", "", 0, null, uninstall, "key")));

    [Fact]
    public void Local_drives_list_this_machines_fixed_drive()
    {
        var drive = Drives.Local()[0];
        Assert.True(drive.Total > 0 && drive.Free <= drive.Total);
    }

    [Fact]
    public void Speed_test_measures_in_a_folder_and_leaves_nothing_behind()
    {
        Assert.Equal(50, SpeedTest.Change(100, 150));
        Assert.Equal(-25, SpeedTest.Change(200, 150));
        Assert.Equal(0, SpeedTest.Change(0, 150));

        using var dir = new TempFolder();
        var steps = new List<string>();
        var result = SpeedTest.Run(dir.Path, new Reports(steps));

        Assert.True(result.DiskWriteMBs > 0 && result.DiskReadMBs > 0 && result.RandomReadIops > 0
                    && result.CpuSingleMBs > 0 && result.CpuAllMBs > 0);
        Assert.Equal(["disk-write", "disk-read", "disk-random", "cpu"], steps);
        Assert.Empty(Directory.GetFiles(dir.Path));
    }

    private sealed class Reports(List<string> seen) : IProgress<string>
    {
        public void Report(string value) => seen.Add(value);
    }
}
