namespace Vitals.Core.Remedies;

/// <summary>
/// Операции привилегированного помощника: всё, что требует прав администратора.
/// </summary>
public enum HelperAction
{
    Apply,
    Undo,
    CreateRestorePoint
}

/// <summary>Запрос родительского процесса к помощнику.</summary>
public sealed record HelperRequest(
    HelperAction Action,
    string RemedyId,
    RemedyPlan? Plan = null,
    RemedyRecord? Record = null,
    bool AllowWithoutRestorePoint = false);
