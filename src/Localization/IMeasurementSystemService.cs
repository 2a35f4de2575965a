namespace CA.Core.Localization
{
    public interface IMeasurementSystemService
    {
        /// <summary>
        /// The user's measurement system from the regional settings.
        /// </summary>
        MeasurementSystem GetMeasurementSystem();
    }
}
