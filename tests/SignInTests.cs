/// <summary>
/// Checks sign-in by token and the redirect lists. SAML tokens act as sessions in both full and
/// shortened form until they expire, and the redirect lists choose commcells and identity providers
/// by user and by flags.
/// </summary>
public class SignInTests(WebApplicationFactory<Program> factory) : Api(factory)
{
    private const string AdminLandingPage = "https://s1.example.com";

    [Fact]
    public async Task SamlTokenAndItsShortFormAreSessionsOfTheUser()
    {
        // The issued token works as a credential by itself: calling the landing page with it
        // resolves to the admin's landing page.
        var token = (string)(await Get("Commcell/SamlToken?validityInMins=10"))["token"];
        Assert.Equal(AdminLandingPage, await Text("ServiceCommcell/LandingPage", token));
        // A shortened token is requested with the long one and starts with the QSDK ShortToken
        // prefix.
        var shortToken = (string)(await Get("Commcell/SamlToken?getShortenedToken=true", token))["token"];
        Assert.StartsWith("QSDK ShortToken ", shortToken);
        Assert.Equal(AdminLandingPage, await Text("ServiceCommcell/LandingPage", shortToken));
    }

    [Fact]
    public async Task ExpiredSamlTokenIsNoSession() =>
        Assert.Equal(401, await Status("ServiceCommcell/LandingPage", null, (string)(await Get("Commcell/SamlToken?validityInMins=0"))["token"]));

    [Fact]
    public async Task SamlTokenRefusesOtherTokenTypesAndUnknownCredentials()
    {
        // A Bearer token is refused with 400, and unknown QSDK credentials give a nonzero
        // errorCode in the body unless the returnHTTPErrorCode header asks for a real 401.
        Assert.Equal(400, await Status("Commcell/SamlToken", null, "Bearer admin-token"));
        Assert.NotEqual(0, (int)(await Get("Commcell/SamlToken", "QSDK unknown"))["errorCode"]);
        var unknown = As("QSDK unknown");
        unknown.DefaultRequestHeaders.Add("returnHTTPErrorCode", "true");
        Assert.Equal(401, (int)(await unknown.GetAsync("Commcell/SamlToken")).StatusCode);
    }

    [Fact]
    public async Task RedirectListByFlags()
    {
        var userList = await Get("CommcellRedirect/RedirectListforUser?user=alice");
        Assert.Equal(["service1"], Names(userList["commcells"], "commcellName"));
        Assert.Equal(["corpIdp"], Names(userList["apps"], "appName"));
        // With globalIdp=true the commcells are dropped and partnerIdp joins the apps.
        var globalList = await Get("CommcellRedirect/RedirectListforUser?user=alice&globalIdp=true");
        Assert.Empty(globalList["commcells"].AsArray());
        Assert.Equal(["corpIdp", "partnerIdp"], Names(globalList["apps"], "appName"));
        var urlList = await Get($"CommcellRedirect/RedirectListforUser?user=admin&webconsoleURL={AdminLandingPage}");
        Assert.Equal(["service1"], Names(urlList["commcells"], "commcellName"));
    }

    [Fact]
    public async Task OpenIdRedirectListsTheUsersEnabledOpenIdApps()
    {
        Assert.Equal(["https://openid.example.com"], Names(await Get("Commcell/SSO/OpenId/Redirect?user=alice"), "url"));
        // Bob has no enabled OpenId app, so his list is empty.
        Assert.Empty((await Get("Commcell/SSO/OpenId/Redirect?user=bob")).AsArray());
    }
}
