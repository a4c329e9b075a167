using Interface.TargetGet;
using Xunit;

namespace JallaNix.Tests
{
    public class TargetFactoryTests
    {
        [Fact]
        public void EmptyIdAndAppbaoGiveTheAppbaoStore()
        {
            foreach (var id in new[] { "", "appbao" })
            {
                var store = TargetResResult.GetTargetGet(id);
                Assert.IsType<AppBaoNew>(store);
                Assert.Equal("appbao", store.Id);
            }
        }
    }
}
