// Also the parameter rules that every action rests on.
public class CommcellTests(WebApplicationFactory<Program> factory) : Api(factory)
{
    [Fact]
    public async Task CommcellRedirectIsEnabled() => Assert.Equal("true", await Text("CommcellRedirect/isEnabled"));

    /// <summary>
    /// The decoded client value, id%3D7 becoming id=7, is appended as the query of the accounts
    /// URL.
    /// </summary>
    [Fact]
    public async Task CvAccountsUrlTakesTheClientAsItsQuery() =>
        Assert.Equal("https://accounts.example.com/sso?id=7", await Text("CvaccountsUrl?client=id%3D7"));

    [Fact]
    public async Task CommcellType() => Assert.Equal("1", await Text("multicommcell/CommcellType"));

    [Fact]
    public async Task MetaData() => Assert.Equal("ROUTER-CERT", (string)(await Get("Commcell/MetaData"))["certificate"]);

    /// <summary>
    /// MSP licence info answers false.
    /// </summary>
    [Fact]
    public async Task MspLicenceIsRefused() => Assert.Equal("false", await Text("MSP/LicenseInfo"));

    [Fact]
    public async Task MissingOrUnconvertibleParameterIs400()
    {
        Assert.Equal(400, await Status("CvaccountsUrl"));
        // A value that cannot be converted to its parameter type, such as ten for commcellId, gets
        // the same 400 as a missing parameter.
        Assert.Equal(400, await Status("ServiceCommcell/Properties?commcellId=ten"));
    }
}
