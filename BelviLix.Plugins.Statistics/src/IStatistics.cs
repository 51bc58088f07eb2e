namespace BelviLix.Plugins.Statistics
{
    /// <summary>
    /// The product class and custom class that a product reports with its statistics.
    /// </summary>
    public interface IStatistics
    {
        string StatisticsProductClass();
        string StatisticsCustomClass();
    }
}
