namespace TELVERIX.Services
{
    public enum SyncTrigger
    {
        _12Hours = 0,
        _24Hours,
        _48Hours,
        _7Days,
        /// <summary>
        /// Set explicitly to 5, so 4 is unused and is treated as 12 hours by the minimum-delay
        /// switch.
        /// </summary>
        _Manually = 5,
        /// <summary>
        /// The default setting; the minimum-delay switch has no case for it, so it waits 12 hours.
        /// </summary>
        SynchroniseWhenNewVideoDetected
    }
}
