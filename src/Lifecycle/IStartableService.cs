namespace CA.Core.Lifecycle
{
    /// <summary>
    /// A service that the host starts once it has been built.
    /// </summary>
    public interface IStartableService
    {
        void Start();
    }
}
