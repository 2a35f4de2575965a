namespace CA.Core.Lifecycle
{
    /// <summary>
    /// A service that the host stops before it shuts down.
    /// </summary>
    public interface IStoppableService
    {
        void Stop();
    }
}
