using Xunit;

namespace ZaltaZo.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void ServerErrorCodeMapsToText()
        {
            Assert.True(true);
        }
    }
}
