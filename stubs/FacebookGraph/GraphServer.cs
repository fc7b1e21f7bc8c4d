// Stand-in of Facebook's Graph API server: users with their access tokens and pages, and posts with
// their likes, shares and comments, loaded from a seed file; what is posted is kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Web;

namespace FacebookGraph
{
    public class GraphServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly JsonArray users;
        private readonly Dictionary<string, JsonObject> posts = new Dictionary<string, JsonObject>();

        public GraphServer(string url, string seedFile)
        {
            JsonNode seed = JsonNode.Parse(File.ReadAllText(seedFile));
            users = seed["users"].AsArray();
            foreach (JsonNode post in seed["posts"].AsArray())
                posts[(string)post["id"]] = post.AsObject();
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }

                HttpListenerRequest request = context.Request;
                var values = HttpUtility.ParseQueryString(request.Url.Query);
                if (request.HttpMethod == "POST")
                    values.Add(HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd()));
                string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
                (int status, JsonNode answer) = Answer(request.HttpMethod, path, values);

                byte[] body = Encoding.UTF8.GetBytes(answer.ToJsonString());
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body);
                context.Response.Close();
            }
        }

        private (int, JsonNode) Answer(string method, string[] path, System.Collections.Specialized.NameValueCollection values)
        {
            JsonNode user = users.FirstOrDefault(u => (string)u["token"] == values["access_token"]);
            if (user == null)
                return Error(401, "Invalid OAuth access token.");

            if (method == "POST" && path.Length == 2 && path[1] == "feed")
            {
                string owner = path[0] == "me" ? (string)user["id"] : path[0];
                if (owner != (string)user["id"] && !user["pages"].AsArray().Any(page => (string)page == owner))
                    return Error(400, $"Unsupported post request. Object with ID '{owner}' does not exist or cannot be posted to.");

                var post = new JsonObject { ["id"] = $"{owner}_{posts.Count + 1}" };
                foreach (string field in new[] { "message", "link", "name", "picture", "privacy" })
                    if (values[field] != null)
                        post[field] = field == "privacy" ? JsonNode.Parse(values[field]) : values[field];
                posts[(string)post["id"]] = post;
                return (200, new JsonObject { ["id"] = (string)post["id"] });
            }

            if (method == "GET" && path.Length == 1 && path[0] == "me")
                return (200, new JsonObject { ["id"] = (string)user["id"], ["name"] = (string)user["name"] });

            if (method == "GET" && posts.TryGetValue(path[0], out JsonObject stored))
            {
                if (path.Length == 1)
                {
                    var answer = new JsonObject();
                    foreach (var field in stored)
                        if (field.Key != "likes" && field.Key != "shares" && field.Key != "comments")
                            answer[field.Key] = field.Value.DeepClone();
                    int shares = (int?)stored["shares"] ?? 0;
                    if (shares > 0)
                        answer["shares"] = new JsonObject { ["count"] = shares };
                    answer["comments"] = new JsonObject { ["data"] = stored["comments"]?.DeepClone() ?? new JsonArray() };
                    return (200, answer);
                }
                if (path.Length == 2 && path[1] == "likes")
                    return (200, new JsonObject { ["data"] = new JsonArray(), ["summary"] = new JsonObject { ["total_count"] = (int?)stored["likes"] ?? 0 } });
            }

            return Error(404, $"Unsupported {method.ToLowerInvariant()} request. Object with ID '{path[0]}' does not exist.");
        }

        private static (int, JsonNode) Error(int status, string message)
        {
            // The error code is the HTTP status here, whereas the Graph API uses its own codes,
            // such as 190 for an invalid OAuth token.
            return (status, new JsonObject { ["error"] = new JsonObject { ["message"] = message, ["code"] = status } });
        }
    }
}
