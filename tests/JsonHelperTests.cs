using Xunit;

// The engine holds one scene, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JsonHelperTests
{
    [Fact]
    public void WrapsArraysInItemsAndReadsThemBack()
    {
        string json = JsonHelper.ToJson(new[] { new PlayerElement { id = 1, playerName = "Ann" } });

        Assert.Equal("{\"Items\":[{\"id\":1,\"playerName\":\"Ann\"}]}", json);
        Assert.Equal("Ann", JsonHelper.FromJson<PlayerElement>(json)[0].playerName);
        Assert.Null(JsonHelper.FromJson<PlayerElement>("{\"players\":[]}"));
    }
}
