namespace CA.Core.Tests.Host
{
    /// <summary>The host program's WCF service: one instance in the container, resolved by its own type.</summary>
    public class CalculatorFacade : ICalculatorFacade
    {
        public int Add(int a, int b) => a + b;
    }
}
