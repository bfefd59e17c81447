using Vitals.Core.Rules;

namespace Vitals.Core.Guardian;

/// <summary>Guardian's memory between polling instances.</summary>
public sealed class GuardianState
{
    /// <summary>Alert key to the last time it was notified, for the flap holddown.</summary>
    public Dictionary<string, DateTime> Raised { get; set; } = [];

    /// <summary>Alerts raised quietly, waiting for the next summary.</summary>
    public List<PendingAlert> Pending { get; set; } = [];

    /// <summary>When the last summary notification went out.</summary>
    public DateTime? LastNotification { get; set; }

    /// <summary>When the "new report ready" notice went out.</summary>
    public DateTime? LastReportNotice { get; set; }

    /// <summary>When periodic maintenance last ran.</summary>
    public DateTime? LastUpkeep { get; set; }
}

/// <summary>An alert condition, named so it is recognised again on the next reading.</summary>
public sealed record GuardianAlert(string Key, Severity Severity, string Title, string Body, string Page);

/// <summary>An alert held quietly until the next summary.</summary>
public sealed record PendingAlert(DateTime Time, GuardianAlert Alert);

/// <summary>The outcome of one polling instance: what to notify now, and the alerts to list.</summary>
public sealed record GuardianDecision(GuardianAlert? Notify, bool NotifyReport,
    IReadOnlyList<GuardianAlert> Listed, string Reason);
