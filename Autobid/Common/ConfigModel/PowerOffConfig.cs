/*
 * Serializable settings for a timed power-off: whether it is on, whether it uses a fixed time, and
 * that time.
 */
using System;

namespace VALNOTRA.Autobid.Common.ConfigModel
{
    [Serializable]
    public class PowerOffConfig
    {
        public bool IsTimerPowerOffEnabled { get; set; }
        public bool IsSpecifiedPowerOffTime { get; set; }
        public DateTime SpecifiedPowerOffTime { get; set; }
        
    }
}
