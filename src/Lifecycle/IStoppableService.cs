namespace CA.Core.Lifecycle { public interface IStoppableService { void Stop(); } }
