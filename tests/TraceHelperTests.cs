/*
 * Checks that TraceHelper frames start at the calling test method, and that GetCallFrame returns
 * as many newline-separated frames as asked, or an empty string for zero.
 */
using Ellemex.Framework.Picker;
using Xunit;

namespace Elterix.Picker.Tests
{
    public class TraceHelperTests
    {
        [Fact]
        public void CallFramesStartAtTheCallerAndStopAtTheCount()
        {
            Assert.Contains(nameof(CallFramesStartAtTheCallerAndStopAtTheCount), TraceHelper.CurrentCallFrame);
            Assert.Equal(2, TraceHelper.GetCallFrame(0, 2).Split('\n', System.StringSplitOptions.RemoveEmptyEntries).Length);
            Assert.Equal("", TraceHelper.GetCallFrame(0, 0));
        }
    }
}
