namespace Vitals.Core.Remedies;

/// <summary>
/// The Delivery Optimization cache: copies of updates Windows keeps to share with other PCs.
/// </summary>
public sealed class DeliveryOptimizationCleanup : FolderCleanupRemedy
{
    public const string RemedyId = "delivery-optimization";
    public override string Id => RemedyId;

    public DeliveryOptimizationCleanup() : base(Default) { }

    private static IReadOnlyList<CleanTarget> Default() =>
    [
        FromCatalog("do.cache", Text.Texts.L("Update sharing cache"))
    ];
}
