using System.Text.Json;
using System.Text.Json.Serialization;
namespace Vitals.Core.Remedies;

/// <summary>
/// The answer of the helper process to one request: a plan, a record of
/// what was applied or undone, or an error message.
/// </summary>
public sealed record HelperResponse(
    RemedyPlan? Plan = null,
    RemedyRecord? Record = null,
    string? Error = null);

public static class RemedyEngine
{
    /// <summary>Every remedy Vitals ships.</summary>
    public static IReadOnlyDictionary<string, Func<IRemedy>> Catalog { get; } =
        new Dictionary<string, Func<IRemedy>>
        {
            ["startup-cleanup"] = () => new StartupCleanup(),
            ["junk-cleanup"] = () => new JunkCleanup(),
            ["browser-cache"] = () => new BrowserCacheCleanup(),
            ["delivery-optimization"] = () => new DeliveryOptimizationCleanup(),
            ["power-plan"] = () => new PowerPlanFix(),
            ["hibernation-size"] = () => new HibernationSize(),
            ["system-repair"] = () => new SystemFileRepair(),
            ["network-reset"] = () => new NetworkReset(),
            ["driver-update"] = () => new DriverUpdateFix(),
        };

    public static IRemedy Create(string id) =>
        Catalog.TryGetValue(id, out var make)
            ? make()
            : throw new ArgumentException($"Unknown remedy {id}");

    /// <summary>
    /// Takes a restore point first for remedies that are undone through one.
    /// If no point can be made, nothing is changed unless
    /// <paramref name="allowWithoutRestorePoint"/> is set.
    /// </summary>
    public static RemedyRecord Apply(
        IRemedy remedy,
        RemedyPlan plan,
        IRestorePoints? restorePoints = null,
        bool allowWithoutRestorePoint = false,
        IProgress<string>? progress = null,
        CancellationToken cancel = default)
    {
        string? point = null;
        if (remedy.Undo == UndoKind.RestorePoint)
        {
            progress?.Report(Text.Texts.L("Creating a restore point"));
            var made = (restorePoints ?? new SystemRestore()).Create(Text.Texts.L($"Vitals: before {RemedyTexts.Title(remedy.Id)}"));
            if (!made.Created && !allowWithoutRestorePoint)
                return new RemedyRecord
                {
                    RemedyId = remedy.Id,
                    Success = false,
                    Failed = [made.Message],
                    Result = $"{Text.Texts.L("Nothing was changed, because no restore point could be made. ")}{made.Message}",
                };
            point = made.Created ? made.Message : null;
        }
        return remedy.Apply(plan, progress, cancel) with { RestorePoint = point };
    }

    /// <summary>Execute one request — what the helper process runs.</summary>
    public static HelperResponse Execute(
        HelperRequest request, IProgress<string>? progress = null, CancellationToken cancel = default)
    {
        try
        {
            var remedy = Create(request.RemedyId);
            return request.Action switch
            {
                HelperAction.Scan => new HelperResponse(Plan: remedy.Scan()),
                HelperAction.Apply =>
                    // No plan? Scan first.
                    new HelperResponse(Record: Apply(remedy, request.Plan ?? remedy.Scan(),
                        allowWithoutRestorePoint: request.AllowWithoutRestorePoint, progress: progress, cancel: cancel)),
                HelperAction.Undo =>
                    new HelperResponse(Record: remedy.Revert(request.Record
                        ?? throw new ArgumentException("No record to undo"))),
                _ => new HelperResponse(Error: Text.Texts.L($"Unknown action {request.Action}")),
            };
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex) { return new HelperResponse(Error: ex.Message); }
    }

    /// <summary>Wire JSON — indented, enums as strings.</summary>
    public static readonly JsonSerializerOptions Json = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() },
    };
}

/// <summary>
/// One JSON file per applied remedy in the history folder.
/// </summary>
public sealed class RemedyHistory(string folder)
{
    public IReadOnlyList<RemedyRecord> Load()
    {
        if (!Directory.Exists(folder)) return [];
        var records = new List<RemedyRecord>();
        foreach (var file in Directory.GetFiles(folder, "*.json"))
        {
            try
            {
                records.Add(JsonSerializer.Deserialize<RemedyRecord>(File.ReadAllText(file), RemedyEngine.Json)!);
            }
            catch (JsonException) { } // a damaged file shouldn't hide the rest
            catch (IOException) { }   // likewise a locked or vanished one
        }
        return records.OrderByDescending(r => r.Applied).ToList();
    }

    public void Save(RemedyRecord record)
    {
        Directory.CreateDirectory(folder);
        File.WriteAllText(
            Path.Combine(folder, $"{record.Applied:yyyyMMdd-HHmmss}-{record.Id}.json"),
            JsonSerializer.Serialize(record, RemedyEngine.Json));
    }

    /// <summary>
    /// Write a revised record back over its own history entry, saving a
    /// fresh one when nothing matches.
    /// </summary>
    public void Update(RemedyRecord record)
    {
        var existing = Directory.Exists(folder)
            ? Directory.GetFiles(folder, $"*-{record.Id}.json").FirstOrDefault()
            : null;
        if (existing is not null)
            File.WriteAllText(existing, JsonSerializer.Serialize(record, RemedyEngine.Json));
        else
            Save(record);
    }
}
