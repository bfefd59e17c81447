using System.Security.Cryptography;
using Vitals.Core.Text;

namespace Vitals.Core.Space;

/// <summary>One group of identical files and how big the waste is.</summary>
public sealed record DuplicateGroup(long Size, IReadOnlyList<string> Paths)
{
    /// <summary>Three copies of a 2 GB file waste 4 GB: keeping one is what is worth doing.</summary>
    public long Wasted => Size * (Paths.Count - 1);
}

/// <summary>
/// Real duplicates only: files are grouped by length, then by a hash of the head, and only
/// survivors of both are hashed in full. A head collision is never reported as a duplicate.
/// Program files and paths inside project folders (bin, obj, node_modules) are left out
/// through <see cref="Eligible"/>.
/// </summary>
public static class Duplicates
{
    /// <summary>Smaller than 1 MB, no disk's time is worth the wasted space.</summary>
    public const long MinSize = 1_048_576;

    /// <summary>Offline files and cloud placeholders (recall on open, recall on data access):
    /// their data is not on the disk.</summary>
    const FileAttributes NotLocal = FileAttributes.Offline | (FileAttributes)0x40000 | (FileAttributes)0x400000;

    /// <summary>Program files and databases: they repeat by design and removing one breaks the program.</summary>
    static readonly HashSet<string> ProgramExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        // Binaries.
        ".dll", ".exe", ".sys", ".pdb", ".so", ".lib", ".node", ".pyd", ".winmd",
        ".msi", ".cab", ".jar", ".class", ".o", ".obj",
        // Game data chunks: identical by design, and the files
        // are read by a program, never removed.
        ".pak",
        // Application databases: they are not user files to wipe out.
        ".dat", ".db",
    };

    /// <summary>Project arborescences where an identical file is the rule, not a discovery.</summary>
    static readonly HashSet<string> SkipFolders = new(StringComparer.OrdinalIgnoreCase)
    {
        "bin", "obj", "node_modules", ".git", ".svn", "packages", ".vs", ".idea",
        "venv", ".venv", "__pycache__", "dist", "build", "target",
    };

    /// <summary>True for a user file worth looking at: not a program binary, not in a project.</summary>
    public static bool Eligible(string path)
    {
        if (ProgramExtensions.Contains(Path.GetExtension(path)))
        {
            return false;
        }
        // Every segment is tested, including the file name itself, so a file named build with no
        // extension is also left out.
        foreach (string part in path.Split('\\', '/'))
        {
            if (SkipFolders.Contains(part))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>The user folders that make sense: Downloads among them.</summary>
    public static IReadOnlyList<string> DefaultFolders() =>
        new[] { Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads"),
         Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
         Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
         Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
         Environment.GetFolderPath(Environment.SpecialFolder.MyVideos),
         Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) }
         .Where(Directory.Exists).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

    public static IReadOnlyList<DuplicateGroup> Find(IEnumerable<string> folders,
        IProgress<string>? progress = null, CancellationToken cancel = default)
    {
        // Setting AttributesToSkip replaces the default of Hidden and System, so hidden files are
        // scanned and only System files are skipped. IgnoreInaccessible keeps a denied subfolder
        // from ending the whole walk.
        var options = new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true,
            AttributesToSkip = FileAttributes.System };
        // Keyed by exact byte length: files can only be identical if their lengths are equal, so
        // this is the cheapest first cut.
        var bySize = new Dictionary<long, List<string>>();
        foreach (string folder in folders)
        {
            foreach (FileInfo f in new DirectoryInfo(folder).EnumerateFiles("*", options))
            {
                // Checked for every file, so a long walk stops promptly once cancelled.
                cancel.ThrowIfCancellationRequested();
                // A file whose data is not on the disk would have to be fetched to be read.
                if (f.Length >= MinSize && Eligible(f.FullName) && (f.Attributes & NotLocal) == 0)
                {
                    if (!bySize.TryGetValue(f.Length, out List<string>? l))
                    {
                        bySize[f.Length] = l = [];
                    }
                    l.Add(f.FullName);
                }
            }
        }

        var groups = new List<DuplicateGroup>();
        // A length seen only once cannot have a duplicate and is never hashed.
        foreach (var (size, paths) in bySize.Where(kv => kv.Value.Count > 1))
        {
            cancel.ThrowIfCancellationRequested();
            // One report per length group, named after its first path.
            progress?.Report(Texts.L("Comparing " + Path.GetFileName(paths[0])));
            // First the head, then the whole file only among the survivors: a large file
            // that differs early is never read in full.
            foreach (var byHead in paths.GroupBy(p => Hash(p, 65_536)).Where(g => g.Key != null && g.Count() > 1))
            {
                // long.MaxValue reads to end of file. Groups whose hash is null are unreadable
                // files and are dropped, as are hashes seen only once.
                foreach (var whole in byHead.GroupBy(p => Hash(p, long.MaxValue))
                             .Where(g => g.Key != null && g.Count() > 1))
                {
                    // The shortest path first.
                    groups.Add(new DuplicateGroup(size, [.. whole.OrderBy(p => p.Length)]));
                }
            }
        }
        // Largest waste first. Three copies of a 5 MB file waste 10 MB and rank above two copies
        // of an 8 MB file, which waste 8 MB.
        return [.. groups.OrderByDescending(g => g.Wasted)];
    }

    /// <summary>SHA-256 of the first <paramref name="limit"/> bytes; null if the file cannot be read.</summary>
    static string? Hash(string path, long limit)
    {
        try
        {
            using var fs = File.OpenRead(path);
            using var sha = SHA256.Create();
            var buffer = new byte[81_920];
            long left = limit;
            int read;
            // Math.Min caps each read at what is left of the limit, so a head hash covers exactly
            // 65,536 bytes. The int cast holds because the result never exceeds the 81,920-byte
            // buffer.
            while (left > 0 && (read = fs.Read(buffer, 0, (int)Math.Min(buffer.Length, left))) > 0)
            {
                sha.TransformBlock(buffer, 0, read, null, 0);
                left -= read;
            }
            // Hash is only set after the final block, which is why the null-forgiving read below
            // holds.
            sha.TransformFinalBlock([], 0, 0);
            return Convert.ToHexString(sha.Hash!);
        }
        catch (Exception)
        {
            // An unreadable file is simply not a duplicate we can talk about.
            return null;
        }
    }
}
