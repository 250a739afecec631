using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the property server through its own Program.
    /// </summary>
    public class PropertyServerTests : IClassFixture<WebApplicationFactory<WEBAPI.Program>>
    {
        private readonly WebApplicationFactory<WEBAPI.Program> mFactory;

        public PropertyServerTests(WebApplicationFactory<WEBAPI.Program> pFactory)
        {
            mFactory = pFactory;
        }

        [Fact]
        public async Task ServerAnswersUnderItsPathBase()
        {
            using HttpClient client = mFactory.CreateClient();
            using HttpResponseMessage response = await client.GetAsync(WEBAPI.Program.PathBase + "/");
            Assert.NotNull(response.Content);
        }
    }
}
