namespace CA.Core.Tests
{
    using Xunit;

    public class CoreTests
    {
        [Fact]
        public void CORE_1_ParsesAndComparesVersions()
        {
            Assert.True(new SoftwareVersion("1.10.0") > new SoftwareVersion("1.9.3"));
            Assert.Equal(new SoftwareVersion("1.02"), new SoftwareVersion("1.2"));
        }
    }
}
