namespace Vitals.Core.Model;

/// <summary>Failed and successful OS update installs.</summary>
public sealed record UpdateData
{
    public int    Days      { get; set; } = 30;                                   // history window
    public bool   Available { get; set; }                                         // update service queryable
    /// <summary>
    /// Failures play no part in LastSuccess.
    /// </summary>
    public List<UpdateFailure> Failures  { get; set; } = [];                      // failed installs in the window
    /// <summary>
    /// LastSuccess is the latest Time here. Its count check returns null on an empty list, where
    /// Max would throw.
    /// </summary>
    public List<UpdateInstall> Installed { get; set; } = [];                      // successful installs — basis of the update date
    /// <summary>Date of the most recent successful install — the OS update date.</summary>
    public DateTime? LastSuccess => Installed.Count > 0 ? Installed.Max(i => i.Time) : null;
}

/// <summary>A single failed update install.</summary>
public sealed record UpdateFailure(DateTime Time, string Title, string ErrorCode);

/// <summary>A single successful update install.</summary>
public sealed record UpdateInstall(DateTime Time, string Title);
