namespace Vitals.Core.Remedies;

/// <summary>Запрос родительского процесса к помощнику.</summary>
public sealed record HelperRequest(
    HelperAction Action,
    string RemedyId,
    RemedyPlan? Plan = null,
    RemedyRecord? Record = null,
    bool AllowWithoutRestorePoint = false);
