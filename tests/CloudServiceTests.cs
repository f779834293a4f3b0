/// <summary>
/// Drives one cloud-service subscription for Bob through subscribe, the registered list, setup
/// details, routing by username and unsubscribe, and checks what each stage changes; a second test
/// covers the error paths.
/// </summary>
public class CloudServiceTests(WebApplicationFactory<Program> factory) : Api(factory)
{
    [Fact]
    public async Task SubscriptionFromSubscribeThroughDetailsToUnsubscribe()
    {
        await Send("CloudService/Subscription/", new { serviceName = "archive", serviceUrl = "https://archive" }, Bob);
        Assert.Equal(["archive"], Names(await Get("CloudServices/Registered", Bob), "serviceName"));
        // Completed setups stay empty until details are posted for the subscription.
        Assert.Empty((await Get("CloudService/CompletedSetups", Bob)).AsArray());
        await Send("CloudService/Subscription/Details", new { serviceName = "archive", details = "plan=gold" }, Bob);
        Assert.Equal(["plan=gold"], Names(await Get("CloudService/CompletedSetups", Bob), "details"));
        Assert.Equal(["https://archive"], Names(await Get("CloudService/Routing?username=bob")));
        // The first unsubscribe succeeds, and repeating it on the other route reports 1 because
        // nothing is left to remove.
        Assert.Equal(0, await ErrorCode("Commcell/CloudService/Unsubscribe/", new { serviceName = "archive" }, Bob));
        Assert.Equal(1, await ErrorCode("CloudService/Unsubscribe/", new { serviceName = "archive" }, Bob));
        Assert.Empty((await Get("CloudServices/Registered", Bob)).AsArray());
    }

    [Fact]
    public async Task DetailsOfNoSubscriptionIsAnErrorAndRoutingNeedsAUsername()
    {
        Assert.Equal(1, await ErrorCode("CloudService/Subscription/Details", new { serviceName = "none" }));
        Assert.Equal(400, await Status("CloudService/Routing"));
    }
}
