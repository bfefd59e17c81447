namespace Vitals.Core.Remedies;

/// <summary>Measures and deletes a target list (see <see cref="CleanTarget"/>).</summary>
public static class FileCleaner
{
    /// <summary>Eligible files across the target and their total size (without opening any file).</summary>
    public static (long Bytes, long Files) Measure(CleanTarget t, DateTime now)
    {
        long bytes = 0, files = 0;
        foreach (FileInfo f in Eligible(t, now)) { bytes += f.Length; files++; }
        return (bytes, files);
    }

    /// <summary>
    /// Deletes the eligible files; a locked one is skipped and counted, without aborting.
    /// Then removes empty folders. Cancelling between files leaves the rest.
    /// </summary>
    public static (long Bytes, long Files, long SkippedInUse) Delete(CleanTarget t, DateTime now, CancellationToken cancel = default)
    {
        long bytes = 0, files = 0, skipped = 0;
        foreach (FileInfo f in Eligible(t, now).ToList())
        {
            cancel.ThrowIfCancellationRequested();
            try
            {
                long size = f.Length;
                if (f.IsReadOnly) f.IsReadOnly = false;
                f.Delete();
                bytes += size; files++;
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException) { skipped++; }
        }

        // Empty folders left inside the catalog paths: browsers recreate them, but leave the machine tidy
        foreach (var root in t.Paths.Where(Directory.Exists))
            RemoveEmptyFolders(root, isRoot: true);

        return (bytes, files, skipped);
    }

    /// <summary>Files of the target that satisfy the age and pattern filters.</summary>
    private static IEnumerable<FileInfo> Eligible(CleanTarget t, DateTime now)
    {
        var options = new EnumerationOptions
        {
            RecurseSubdirectories = t.FilePattern == null, // junk files sit at the root; caches are nested
            IgnoreInaccessible = true,
            AttributesToSkip = FileAttributes.System | FileAttributes.ReparsePoint // never follow mounted links
        };

        foreach (var p in t.Paths)
        {
            IEnumerable<FileInfo> files;
            if (File.Exists(p))
            {
                var f = new FileInfo(p);
                if (Fresh(f)) yield return f;
                continue;
            }
            if (!Directory.Exists(p)) continue;
            try
            {
                files = [.. new DirectoryInfo(p).EnumerateFiles(t.FilePattern ?? "*", options)];
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException) { continue; }
            foreach (var f in files.Where(Fresh)) yield return f;
        }

        bool Fresh(FileInfo f) => t.MinAge is not { } age || now - f.LastWriteTime >= age;
    }

    private static void RemoveEmptyFolders(string dir, bool isRoot)
    {
        try
        {
            foreach (var sub in Directory.EnumerateDirectories(dir))
                if ((File.GetAttributes(sub) & FileAttributes.ReparsePoint) == 0) // never cross a mount point
                    RemoveEmptyFolders(sub, isRoot: false);
            if (!isRoot && !Directory.EnumerateFileSystemEntries(dir).Any())
                Directory.Delete(dir);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
    }
}
