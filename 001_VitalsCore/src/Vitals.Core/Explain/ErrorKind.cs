namespace Vitals.Core.Explain
{
    /// <summary>Recurring errors by stable ID, for counting and trend.</summary>
    public enum ErrorKind
    {
        StopCode,
        LiveKernel,
        AppException,
        /// <summary>
        /// Its codes are HRESULTs, kept as 0x plus eight uppercase hex digits.
        /// </summary>
        Update,
        /// <summary>Any other event-log provider and event id.</summary>
        Event,
    }
}
