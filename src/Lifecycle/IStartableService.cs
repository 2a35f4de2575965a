namespace CA.Core.Lifecycle { public interface IStartableService { void Start(); } }
