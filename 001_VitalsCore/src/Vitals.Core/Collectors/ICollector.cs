using Vitals.Core.Model;
using Vitals.Core.Rules;

namespace Vitals.Core.Collectors
{
    /// <summary>One group of measurements: one class, one area.</summary>
    public interface ICollector
    {
        string Name { get; }
        /// <summary>
        /// Each collector has exactly one area. Measurements of another area belong in another
        /// collector.
        /// </summary>
        Area Area { get; }
        /// <summary>True when limited rights can misreport these measurements.</summary>
        bool PrefersAdmin { get; }
        /// <summary>Measures its area and puts the results in the checkup.</summary>
        void Collect(CheckupData data, CollectorContext context);
    }
}
