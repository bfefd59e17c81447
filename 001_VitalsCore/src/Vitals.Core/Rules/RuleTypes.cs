using Vitals.Core.Model;

namespace Vitals.Core.Rules
{
    /// <summary>The part of the machine a measurement or finding belongs to.</summary>
    public enum Area
    {
        Stability,
        Disk,
        Security,
        Performance,
        Boot,
        Updates,
        Battery,
        Drivers,
        Cooling,
        Network,
    }

    /// <summary>How sure a finding is.</summary>
    public enum Confidence
    {
        /// <summary>
        /// Ordered least to most sure, like Severity and Impact.
        /// </summary>
        Low,
        Medium,
        High,
    }

    /// <summary>Turns checkup data into findings.</summary>
    public interface IRule
    {
        IEnumerable<Finding> Evaluate(CheckupData data, RuleContext ctx);
    }

    /// <summary>How much a user notices the effect of a finding.</summary>
    public enum Impact
    {
        Small,
        Noticeable,
        Large,
    }

    /// <summary>How serious a finding is.</summary>
    public enum Severity
    {
        /// <summary>
        /// Ordered mildest to gravest, and comparisons between values follow that order. Insert new
        /// members where they rank.
        /// </summary>
        Info,
        Low,
        Medium,
        High,
        Critical,
    }
}
