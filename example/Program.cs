// Plays the CMS's part: creates both adapters, sets their parameters from key=value arguments, shows
// their fields, admin HTML and availability, then publishes through Facebook or reads a post's metrics.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Norrovia;
using Norrovia.Content.Social;
using Norrovia.Content.Social.Adapters.FacebookAdapter;
using Norrovia.Content.Social.Adapters.GooglePlusAdapter;
using Norrovia.Content.Social.Metrics;

// Builds the global Context and both adapters from the options before anything renders, because
// the Facebook adapter's admin text reads the site root from Context.Current. The publish and
// metrics calls reach the Graph address named in FACEBOOK_GRAPH_URL. Refusals raised as
// InvalidOperationException are printed and do not end the run. Each argument is split at its
// first '=' only, so a value such as a link may itself hold '='. An argument with no '=' gets an
// empty value, and repeating a key makes ToDictionary throw.
var options = args.Select(arg => arg.Split('=', 2)).ToDictionary(pair => pair[0], pair => pair.Length > 1 ? pair[1] : "");
// A key that was not given reads as null, which is what the checks below test for. A bare key such
// as message gives an empty string, so it still counts as given.
string Option(string key) => options.GetValueOrDefault(key);

Context.Current = new Context(new Uri(Option("site") ?? "http://localhost/"));
var googlePlus = new GooglePlusAdapter { ClientID = Option("clientid"), SecretKey = Option("secret"), RefreshToken = Option("refresh") };
var facebook = new FacebookAdapter { AccessToken = Option("token"), FacebookURL = Option("url") };

foreach (Adapter adapter in new Adapter[] { googlePlus, facebook })
{
    Console.WriteLine("== " + adapter.GetType().Name);
    foreach (Field field in adapter.GetFields())
        Console.WriteLine($"field {field.Type} '{field.Name}' required={field.Required} length={field.MinLength}..{field.MaxLength}");
    adapter.RenderAdditionalContent(Console.Out);
}
// This AccessToken is the token endpoint address, not a token. The client's other two members
// throw NotSupportedException, so only this one is printed.
Console.WriteLine("GooglePlusClient.AccessToken: " + new GooglePlusClient().AccessToken);
Console.WriteLine("Facebook availability: " + facebook.GetAvailability().Status);

try
{
    if (Option("message") != null)
    {
        PublishResult result = facebook.Publish(new PublishData { Title = Option("title"), Body = Option("message"), Link = Option("link"), Image = Option("image") });
        Console.WriteLine($"Success: {result.Success}\nStatusText: {result.StatusText}\nPostID: {result.PostID}");
    }
    if (Option("metrics") != null)
    {
        var filters = new Dictionary<string, object>();
        if (Option("from") != null)
            filters["From"] = DateTime.Parse(Option("from"), CultureInfo.InvariantCulture);
        if (Option("to") != null)
            filters["To"] = DateTime.Parse(Option("to"), CultureInfo.InvariantCulture);
        var request = new PostMetricsRequest { Post = new Post { PublishResult = new PublishResult { PostID = Option("metrics") } }, Filters = filters };
        var metrics = (FacebookPostMetrics)facebook.GetMetrics(request);
        if (metrics == null)
            Console.WriteLine("Post not found.");
        else
        {
            Console.WriteLine($"Likes: {metrics.TotalLikes}\nShares: {metrics.TotalShares}\nComments: {metrics.TotalComments}");
            foreach (var day in metrics.Dynamics)
                Console.WriteLine($"{day.Key:yyyy-MM-dd}: {day.Value}");
        }
    }
}
catch (InvalidOperationException exception)
{
    Console.WriteLine(exception.Message);
}
