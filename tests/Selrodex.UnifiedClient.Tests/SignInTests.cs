using System.Net;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Selrodex.UnifiedClient.Tests;

public class SignInTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    private record ClaimRecord(string Type, string Value);

    [Fact]
    public async Task BffSignInGivesTheClaimsTheDefaultPolicyNeedsAndSignOutEndsIt()
    {
        var client = factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false, HandleCookies = true });
        client.DefaultRequestHeaders.Add("X-CSRF", "1");
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("bff/user?slide=false")).StatusCode);

        var login = await client.GetAsync("bff/login?returnUrl=%2Fcollections");
        Assert.Equal("/collections", login.Headers.Location?.OriginalString);

        var claims = await client.GetFromJsonAsync<List<ClaimRecord>>("bff/user?slide=false");
        foreach (var type in new[] { "sub", "name", "tenant_id" })
            Assert.Contains(claims!, c => c.Type == type && c.Value.Length > 0);
        Assert.Contains(claims!, c => c.Type == "role" && c.Value == "USER");

        await client.GetAsync($"bff/logout?sid={claims!.Single(c => c.Type == "sid").Value}&returnurl=%2F");
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("bff/user?slide=false")).StatusCode);
    }
}
