namespace Vitals.Core
{
    /// <summary>Overall state of one area.</summary>
    public enum AreaStatus { Good, Attention, Problem, NotMeasured }

    /// <summary>Level states for measured objects; the GUI picks colours.</summary>
    public enum MeasureLevel { Neutral, Good, Warn, Bad }
}
