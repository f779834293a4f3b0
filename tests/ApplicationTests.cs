/*
 * Exercises the cloud-connector OAuth application and third-party identity-provider endpoints over
 * HTTP and asserts on the JSON each call returns. Lists are compared by the values under one key,
 * and Assert.Equal checks them in order. The third-party test adds, changes and removes an app
 * named newIdp in sequence, so each step depends on the one before it.
 */
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

public class ApplicationTests(WebApplicationFactory<Program> factory) : Api(factory)
{
    [Fact]
    public async Task CloudConnectorAppsByProviderTypeAndId()
    {
        // With no filter both apps come back; providerId 8 together with appType 1 narrows the
        // list to office-app alone.
        Assert.Equal(["office-app", "azure-app"], Names((await Get("CloudConnector/Application"))["oauthApplications"], "appId"));
        Assert.Equal(["office-app"], Names((await Get("CloudConnector/Application?providerId=8&appType=1"))["oauthApplications"], "appId"));
        // An app id in the path returns only that app, still wrapped in the oauthApplications
        // array.
        Assert.Equal(["azure-app"], Names((await Send("CCloudConnector/Application/azure-app", null))["oauthApplications"], "appId"));
    }

    [Fact]
    public async Task LoginAppsOfTheWebconsoleUrl()
    {
        var resp = await Send("CloudConnector/Application/Login", new { appType = 1, sourceWebconsoleUrl = "https://s1.example.com" });
        Assert.Equal(["azure-app"], Names(resp["oauthApplications"], "appId"));
        // Leaving out sourceWebconsoleUrl fails the whole request with status 400 instead of an
        // error code in the body.
        Assert.Equal(400, await Status("CloudConnector/Application/Login", new { appType = 1 }));
    }

    [Fact]
    public async Task OpenGivesTheSecretEncryptedWithTheConfiguredKey()
    {
        var resp = await Send("CloudConnector/Application/Open", new { appIds = new[] { "office-app" } });
        // The secret is Base64 of a 16-byte IV followed by AES-CBC ciphertext, so encrypted[..16]
        // serves as the IV and encrypted[16..] as the data, decrypted with the key from
        // CryptoHelper:Key.
        var encrypted = Convert.FromBase64String((string)resp["oauthApplications"][0]["appSecretForWeb"]);
        using var aes = Aes.Create();
        aes.Key = Convert.FromBase64String(factory.Services.GetRequiredService<IConfiguration>()["CryptoHelper:Key"]);
        Assert.Equal("office-secret", Encoding.UTF8.GetString(aes.DecryptCbc(encrypted[16..], encrypted[..16])));
        // An unknown app id is rejected with 400.
        Assert.Equal(400, await Status("CloudConnector/Application/Open", new { appIds = new[] { "unknown" } }));
    }

    [Fact]
    public async Task ThirdPartyAppsOfATypeAndOfTheUser()
    {
        Assert.Equal(["openIdp"], Names(await Get("ThirdParty/App?appType=OpenId"), "appName"));
        Assert.Equal(["corpIdp", "oldIdp", "openIdp"], Names(await Get("ThirdParty/App/All", Alice), "appName"));
    }

    [Fact]
    public async Task AddModifyDeleteByOperation()
    {
        // Builds one newIdp SAML request, where opType 1 adds, 2 modifies and 3 deletes, matching
        // the calls below.
        object Req(int opType, string url) => new { opType, apps = new[] { new { appName = "newIdp", appType = "SAML", url } } };
        Assert.Equal(0, await ErrorCode("ThirdParty/App", Req(1, "https://a")));
        // Adding the same app name a second time reports errorCode 1 instead of creating a
        // duplicate.
        Assert.Equal(1, await ErrorCode("ThirdParty/App", Req(1, "https://a")));
        await Send("ThirdParty/App", Req(2, "https://b"), Admin, "PUT");
        Assert.Equal("https://b", (string)(await Send("ThirdParty/SAML/App", new { appName = "newIdp" }))["app"]["url"]);
        Assert.Equal(0, await ErrorCode("ThirdParty/App", Req(3, null), Admin, "DELETE"));
        // Once newIdp is deleted, modifying it reports errorCode 1.
        Assert.Equal(1, await ErrorCode("ThirdParty/App", Req(2, null), Admin, "PUT"));
    }

    [Fact]
    public async Task SamlAppInfoOnlyForSamlApps()
    {
        Assert.Equal("https://idp.example.com", (string)(await Send("ThirdParty/SAML/App", new { appName = "corpIdp" }))["app"]["url"]);
        // openIdp is not a SAML app, so the SAML lookup answers with errorCode 1 instead of app
        // data.
        Assert.Equal(1, (int)(await Send("ThirdParty/SAML/App", new { appName = "openIdp" }))["error"]["errorCode"]);
    }
}
