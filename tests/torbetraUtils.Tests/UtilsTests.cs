using Xunit;

namespace torbetra.Utils.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void Smoke() { Assert.True(true); }
    }
}
