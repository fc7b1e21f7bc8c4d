/*
 * xUnit tests drive FacebookAdapter over real HTTP into an in-process GraphServer seeded from
 * seed.json, so they can assert both the adapter's results and the posts the server stored. The
 * static constructor runs once, fixing the port and the setting every client reads. The instance
 * constructor resets Context.Current before each test, because the rendered text and picture
 * addresses are expected to derive from it. Posts published by one test stay in the server's
 * memory for the rest of the run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Facebook;
using FacebookGraph;
using Norrovia;
using Norrovia.Content.Social;
using Norrovia.Content.Social.Adapters.FacebookAdapter;
using Norrovia.Content.Social.Metrics;
using Xunit;

// Runs FacebookAdapter against the Graph stand-in, started here on a free port.
public class FacebookTests
{
    private static readonly GraphServer Graph;

    static FacebookTests()
    {
        // Binding to port 0 lets the operating system pick a free port. The probe is stopped at
        // once so the HttpListener can take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string url = $"http://localhost:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        // FacebookClient reads this setting on every request, so setting it here, before any
        // client exists, sends every adapter call in the run to this server.
        Environment.SetEnvironmentVariable("FACEBOOK_GRAPH_URL", url);
        Graph = new GraphServer(url, Path.Combine(AppContext.BaseDirectory, "seed.json"));
    }

    public FacebookTests()
    {
        Context.Current = new Context(new Uri("https://shop.example.com/news/today"));
    }

    private static dynamic Read(string postId)
    {
        // A GET of a stored post does not check its owner, so this known token can read posts of
        // any user. The answer is a GraphObject, so missing members read as null instead of
        // throwing.
        return new FacebookClient("ada-token").Get(postId);
    }

    private static PostMetricsRequest Request(string postId, Dictionary<string, object> filters = null)
    {
        return new PostMetricsRequest { Post = new Post { PublishResult = new PublishResult { PostID = postId } }, Filters = filters };
    }

    [Fact]
    public void GetFieldsGivesTheFourDeclaredFields()
    {
        var fields = new FacebookAdapter().GetFields().Select(f => (f.Type, f.Required, f.MinLength, f.MaxLength, f.Name));

        Assert.Equal(new[] { (FieldType.String, true, 1, 255, "Message title"), (FieldType.Text, true, 1, 10000, ""), (FieldType.Date, false, 12, 255, ""), (FieldType.Url, false, 0, 255, "") }, fields);
    }

    [Fact]
    public void RenderAdditionalContentWiresTheButtonAndNamesTheSiteRoot()
    {
        var output = new StringWriter();
        new FacebookAdapter().RenderAdditionalContent(output);

        Assert.Contains("{ AppID: '#Facebook.OverrideAppID', AppSecret: '#Facebook.OverrideAppSecret', PostAsPage: '#Facebook.PostAsPage', PageURL: '#Facebook.FacebookURL' }", output.ToString());
        Assert.Contains("e.g. https://shop.example.com.</li>", output.ToString());
        Assert.Contains("permissions are \"publish_actions\"", output.ToString());
    }

    [Theory]
    [InlineData(null, ChannelAvailabilityStatus.NotAuthorized)]
    [InlineData("revoked-token", ChannelAvailabilityStatus.AuthorizationRevoked)]
    [InlineData("ada-token", ChannelAvailabilityStatus.Available)]
    public void GetAvailabilityFollowsTheToken(string token, ChannelAvailabilityStatus status)
    {
        Assert.Equal(status, new FacebookAdapter { AccessToken = token }.GetAvailability().Status);
    }

    [Fact]
    public void PublishToOwnFeedSendsPrivacyLinkAndPicture()
    {
        var result = new FacebookAdapter { AccessToken = "ada-token", FacebookURL = " " }.Publish(new PublishData { Title = "Sale", Body = "Winter sale", Link = "https://shop.example.com/sale", Image = "/Images/sale.jpg" });

        Assert.True(result.Success);
        Assert.Equal("Your post has been sent!", result.StatusText);
        // The number after the underscore is the count of all stored posts plus one, including
        // seeded posts and those of other tests, so only the prefix is stable.
        Assert.StartsWith("1001_", result.PostID);
        dynamic post = Read(result.PostID);
        Assert.Equal("Winter sale", post.message);
        Assert.Equal("EVERYONE", post.privacy.value);
        Assert.Equal("https://shop.example.com/sale", post.link);
        Assert.Equal("Sale", post.name);
        Assert.Equal("https://shop.example.com/Files/Images/sale.jpg", post.picture);
    }

    [Fact]
    public void PublishToPageSendsNoPrivacyAndNoLinkWithoutOne()
    {
        var result = new FacebookAdapter { AccessToken = "ada-token", FacebookURL = "https://www.facebook.com/pages/Shop/2001/" }.Publish(new PublishData { Title = "Hours", Body = "Open late" });

        Assert.StartsWith("2001_", result.PostID);
        dynamic post = Read(result.PostID);
        Assert.Equal("Open late", post.message);
        Assert.Null(post.privacy);
        Assert.Null(post.link);
        Assert.Null(post.name);
    }

    [Fact]
    public void PublishRefusesWhatCannotBeSent()
    {
        var data = new PublishData { Title = "Sale", Body = "Winter sale" };

        Assert.Throws<InvalidOperationException>(() => new FacebookAdapter().Publish(data));
        Assert.Throws<InvalidOperationException>(() => new FacebookAdapter { AccessToken = "revoked-token" }.Publish(data));
        Assert.Throws<InvalidOperationException>(() => new FacebookAdapter { AccessToken = "ada-token" }.Publish(new PublishData { Title = "Sale", Body = "" }));

        var result = new FacebookAdapter { AccessToken = "ben-token", FacebookURL = "https://www.facebook.com/2001" }.Publish(data);
        Assert.False(result.Success);
        Assert.Contains("Object with ID '2001' does not exist", result.StatusText);
    }

    [Fact]
    public void GetMetricsCountsLikesSharesAndCommentsPerDay()
    {
        var adapter = new FacebookAdapter { AccessToken = "ada-token" };

        var metrics = (FacebookPostMetrics)adapter.GetMetrics(Request("1001_501"));
        Assert.Equal((5, 2, 3), (metrics.TotalLikes, metrics.TotalShares, metrics.TotalComments));
        Assert.Equal(new Dictionary<DateTime, int> { [new DateTime(2026, 12, 1, 0, 0, 0, 1)] = 2, [new DateTime(2026, 12, 3, 0, 0, 0, 1)] = 1 }, metrics.Dynamics);

        var filtered = (FacebookPostMetrics)adapter.GetMetrics(Request("1001_501", new Dictionary<string, object> { ["From"] = new DateTime(2026, 12, 2), ["To"] = new DateTime(2026, 12, 4) }));
        // The totals stay unfiltered, while Dynamics keeps only the days between From and To. Of
        // the three comments counted on two days, only the day holding one comment is left.
        Assert.Equal(3, filtered.TotalComments);
        Assert.Equal(new Dictionary<DateTime, int> { [new DateTime(2026, 12, 3, 0, 0, 0, 1)] = 1 }, filtered.Dynamics);
    }

    [Fact]
    public void GetMetricsReadsAPostPublishedInTheSameRun()
    {
        var adapter = new FacebookAdapter { AccessToken = "ada-token" };
        string postId = adapter.Publish(new PublishData { Title = "News", Body = "Fresh news" }).PostID;

        var metrics = (FacebookPostMetrics)adapter.GetMetrics(Request(postId));
        Assert.Equal((0, 0, 0), (metrics.TotalLikes, metrics.TotalShares, metrics.TotalComments));
    }

    [Fact]
    public void GetMetricsRefusesAnEmptyIdAndMissesAnUnknownPost()
    {
        var adapter = new FacebookAdapter { AccessToken = "ada-token" };

        Assert.Throws<InvalidOperationException>(() => adapter.GetMetrics(Request("")));
        Assert.Throws<InvalidOperationException>(() => adapter.GetMetrics(null));
        // An unknown ID gets a 404, which the client returns as data rather than throwing; the
        // adapter is expected to turn it into null.
        Assert.Null(adapter.GetMetrics(Request("1001_999")));
    }

    [Theory]
    [InlineData("pages/MyPage/12345/", "12345")]
    [InlineData("https://www.facebook.com/MyPage?ref=x", "MyPage")]
    [InlineData("https://www.facebook.com/MyPage/?ref=x", "MyPage")]
    [InlineData(null, "")]
    [InlineData("", "")]
    public void GetPageIDKeepsTheLastSegment(string url, string pageId)
    {
        // The query string and any trailing slash are dropped before the last segment is taken,
        // and null or empty input gives an empty ID.
        Assert.Equal(pageId, FacebookAdapter.GetPageID(url));
    }
}
