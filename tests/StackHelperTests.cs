using System.Diagnostics;
using Xunit;

namespace EmbeddedUI.Tests
{
    /// <summary>The caller names that the trace log writes in each line.</summary>
    public class StackHelperTests
    {
        [Fact]
        public void CallerNameReadsTheFrameAtTheDepthGiven()
        {
            Assert.Equal("StackHelperTests.CallerNameReadsTheFrameAtTheDepthGiven", StackHelper.CallerName(1));
        }
    }
}
