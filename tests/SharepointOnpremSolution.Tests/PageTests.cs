using Xunit;

namespace SharepointOnpremSolution.Tests
{
    public class PageTests
    {
        [Fact]
        public void SendsOneDocumentFromALibrary()
        {
            using (TestSite site = new TestSite())
            {
                Page first = site.Send("listId=" + site.Library + "&itemIds=1&type=DOCUMENT_LIBRARY");
                Assert.Equal(302, first.Status);
                Page second = site.Get(first.Location, TestSite.Alice);
                Assert.Contains("src=\"" + first.Query("url") + "\"", second.Body);
            }
        }
    }
}
