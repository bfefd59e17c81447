using System.Security.Cryptography;
using System.Text.Json;
using Vitals.Core.Remedies;

// A small privileged program: it performs exactly one operation described
// by a hash-verified request file, writes the result next to it, then exits.
Environment.Exit(Run(args));

static int Run(string[] args)
{
    // A wrong argument count exits with 2 and writes no result file.
    if (args.Length != 3)
        return 2;
    var requestPath = args[0];
    var resultPath = args[1];
    var expectedHash = args[2];
    var progressPath = resultPath + ".progress";
    HelperResponse response;
    try
    {
        var raw = File.ReadAllBytes(requestPath);
        // Hashing the same bytes that get deserialized means edits after the check cannot slip in.
        // The comparison ignores case because ToHexString returns uppercase.
        if (!string.Equals(Convert.ToHexString(SHA256.HashData(raw)), expectedHash,
                           StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("The request changed after it was approved; nothing was done.");
        var request = JsonSerializer.Deserialize<HelperRequest>(raw, RemedyEngine.Json)
                      ?? throw new InvalidDataException("Empty request");
        response = RemedyEngine.Execute(request, new FileProgress(progressPath), CancellationToken.None);
    }
    catch (Exception ex)
    {
        response = new HelperResponse(null, null, ex.Message);
    }
    // Writing a temp file and moving it over the result means a reader never sees a half-written
    // response.
    var tmp = resultPath + ".tmp";
    File.WriteAllText(tmp, JsonSerializer.Serialize(response, RemedyEngine.Json));
    File.Move(tmp, resultPath, overwrite: true);
    return response.Error is null ? 0 : 1;
}

/// Writes live command output to a file, polled by the app.
internal sealed class FileProgress(string path) : IProgress<string>
{
    public void Report(string value)
    {
        try { File.WriteAllText(path, value); }
        catch (IOException) { } // progress is best effort
    }
}
