namespace CA.Core.Localization
{
    public enum MeasurementSystem
    {
        US,
        Metric
    }
}
