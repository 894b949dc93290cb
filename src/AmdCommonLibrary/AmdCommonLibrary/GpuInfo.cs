namespace AmdCommonLibrary
{
    /// <summary>
    /// One graphics card: who it is and, where its driver reports them, its live readings (null
    /// when unknown).
    /// </summary>
    internal abstract class GpuInfo
    {
        public string Name { get; protected set; }
        public string Manufacturer { get; protected set; }
        public string DeviceId { get; protected set; }
        public int BusNumber { get; protected set; }
        public string PowerUnit { get; protected set; }

        public virtual decimal? Frequency => null;
        public virtual decimal? MinFrequency => null;
        public virtual decimal? MaxFrequency => null;
        public virtual decimal? MemoryFrequency => null;
        public virtual decimal? MinMemoryFrequency => null;
        public virtual decimal? Voltage => null;
        public virtual int? Temperature => null;
        public virtual int? Utilization => null;
        public virtual int? Power => null;
        public virtual int? FanSpeedPercent => null;
        public virtual int? FanSpeedRpm => null;

        public virtual void GetFanSpeedInfo(out int rpmMin, out int rpmMax, out int percentMin, out int percentMax)
        {
            rpmMin = rpmMax = percentMin = percentMax = 0;
        }
    }
}
