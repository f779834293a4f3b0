/*
 * Tests the router side of multi-commcell management: service commcells register by certificate
 * exchange, users are associated with them through an XML request, and user spaces, properties and
 * app security are read back. The main test is ordered. Bob's landing page is the router's own
 * until the XML association links him to the commcell registered as s20, and after that his lists
 * and his landing page point there.
 */
using System.Text;

public class MultiCommcellTests(WebApplicationFactory<Program> factory) : Api(factory)
{
    private Task<JsonNode> Register(int commcellId, string name) =>
        Send("multiCommcell/ExchangeCertificate", new { commcellMetadata = new { commcellId, commcellGUID = $"G{commcellId}", commcellName = name, commcellUrl = $"https://{name}" } });

    [Fact]
    public async Task RegisteredCommcellGetsUsersThroughXmlAndReachesTheirListsAndLandingPage()
    {
        Assert.Equal("https://router.example.com", await Text("ServiceCommcell/LandingPage", Bob));
        await Register(20, "old");
        // Registering id 20 again under a new name returns the router certificate and still leaves
        // a single G20 entry, which later lists show as s20.
        Assert.Equal("ROUTER-CERT", (string)(await Register(20, "s20"))["certificate"]);
        Assert.Single((await Get("Security/MultiCommcell")).AsArray(), commcell => (string)commcell["commcellMetadata"]["commcellGUID"] == "G20");
        var xml = "<SetSecurityAssociationsThreeWayAssociationRequest><associations><ServiceCommcell><commcellMetadata><commcellGUID>G20</commcellGUID>"
            + "</commcellMetadata><userNames><string>bob</string></userNames></ServiceCommcell></associations></SetSecurityAssociationsThreeWayAssociationRequest>";
        // The association is sent as XML that names the commcell by GUID and its users as a string
        // list, and the reply is checked as raw text for errorCode 0.
        var set = await As(Admin).PostAsync("Security/MultiCommcell", new StringContent(xml, Encoding.UTF8, "application/xml"));
        Assert.Contains("\"errorCode\":0", await set.Content.ReadAsStringAsync());
        Assert.Equal(["s20"], Names(await Get("MultiCommcellsForUser/", Bob), "commcellName"));
        Assert.Equal(["s20"], Names(await Get("CommcellRedirect/Multicommcell", Bob), "commcellName"));
        Assert.Equal("https://s20", await Text("ServiceCommcell/LandingPage", Bob));
    }

    [Fact]
    public async Task ExchangeCertificateNeedsMetadata() => Assert.Equal(400, await Status("multiCommcell/ExchangeCertificate", new { }));

    [Fact]
    public async Task LinkThenUnlinkTwice()
    {
        await Send("multiCommcell/LinkPelvevelId", new { pelvevelId = "p1" });
        // Unlinking succeeds once and reports 1 when the id is already unlinked.
        Assert.Equal(0, await ErrorCode("multiCommcell/UnlinkPelvevelId", new { pelvevelId = "p1" }));
        Assert.Equal(1, await ErrorCode("multiCommcell/UnlinkPelvevelId", new { pelvevelId = "p1" }));
    }

    [Fact]
    public async Task SyncUserSpaceByGuidElseById()
    {
        // A GUID takes precedence over commcellId when both are given: G10 yields admin and alice,
        // while id 11 alone yields only admin, and an unknown id 99 gives errorCode 1.
        Assert.Equal(["admin", "alice"], Names((await Get("RouterCommcell/SyncUserSpace?commcellGUID=G10&commcellId=11"))["userNames"]));
        Assert.Equal(["admin"], Names((await Get("RouterCommcell/SyncUserSpace?commcellId=11"))["userNames"]));
        Assert.Equal(1, (int)(await Get("RouterCommcell/SyncUserSpace?commcellId=99"))["error"]["errorCode"]);
    }

    [Fact]
    public async Task ServiceCommcellOfTheUserAllOrOne()
    {
        Assert.Equal(["service1", "service2"], Names(await Get("ServiceCommCell"), "commcellName"));
        Assert.Equal(["service2"], Names(await Get("ServiceCommCell?commcellId=11"), "commcellName"));
    }

    [Fact]
    public async Task PropertiesUpdatedThenRead()
    {
        await Send("ServiceCommcell/Properties", new { commcellMetadata = new { commcellId = 11, commcellName = "service2", commcellUrl = "https://new" } });
        Assert.Equal("https://new", (string)(await Get("ServiceCommcell/Properties?commcellId=11"))["commcellMetadata"]["commcellUrl"]);
        Assert.Equal(1, (int)(await Get("ServiceCommcell/Properties?commcellId=99"))["error"]["errorCode"]);
    }

    [Fact]
    public async Task UserSpaceWithMetadataForRegistration()
    {
        var plain = await Get("ServiceCommcell/UserSpace");
        Assert.Equal(["admin", "alice", "bob"], Names(plain["userNames"]));
        // The plain user space carries no commcellMetadata; the registration variant adds the
        // router's own metadata.
        Assert.Null(plain["commcellMetadata"]);
        Assert.Equal("router", (string)(await Get("ServiceCommcell/UserSpace/registration"))["commcellMetadata"]["commcellName"]);
    }

    [Fact]
    public async Task MultiCommcellAppSecuritySetsTheAppsUsers()
    {
        await Send("ServiceCommcell/MultiCommcellApp/Security", new { apps = new[] { new { appName = "partnerIdp", userNames = new[] { "alice" } } } });
        Assert.Equal(["alice"], Names((await Send("ThirdParty/SAML/App", new { appName = "partnerIdp" }))["app"]["userNames"]));
    }
}
