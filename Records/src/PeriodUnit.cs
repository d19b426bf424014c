namespace Records
{
    /// <summary>
    /// Step used by RenewalSchedule.AddPeriods.
    /// </summary>
    public enum PeriodUnit
    {
        Days,
        Months,
        Years
    }
}
