using Adobe.Sign.Utils;
using Xunit;

namespace SharepointOnpremSolution.Tests
{
    public class RulesTests
    {
        [Fact]
        public void ValidateListAndItemID()
        {
            int[] ids = null;
            Assert.True(ListUtils.validateListAndItemID("x", "3, 5,7", ref ids));
            Assert.Equal(new[] { 3, 5, 7 }, ids);
        }
    }
}
