// Stand-in of the Facebook C# SDK's Graph client (the Facebook NuGet package is not served here).
// It sends real HTTP requests to the Graph address in the setting FACEBOOK_GRAPH_URL, by default the
// Graph stand-in under stubs/FacebookGraph, and hands the JSON answer back as a GraphObject.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;

namespace Facebook
{
    public class FacebookClient
    {
        private static readonly HttpClient Http = new HttpClient();

        private readonly string accessToken;

        public FacebookClient(string accessToken)
        {
            this.accessToken = accessToken;
        }

        public object Get(string path)
        {
            return Get(path, null);
        }

        public object Get(string path, object parameters)
        {
            return Send(HttpMethod.Get, path, parameters);
        }

        public object Post(string path, object parameters)
        {
            return Send(HttpMethod.Post, path, parameters);
        }

        // Throws FacebookApiException when the Graph refuses the token; any other error answer comes
        // back as the result with "error" holding the message text.
        private object Send(HttpMethod method, string path, object parameters)
        {
            var values = new Dictionary<string, string> { ["access_token"] = accessToken };
            var pairs = parameters as IDictionary<string, object>
                ?? parameters?.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(parameters));
            foreach (var pair in pairs ?? new Dictionary<string, object>())
                if (pair.Value != null)
                    values[pair.Key] = pair.Value as string ?? JsonSerializer.Serialize(pair.Value);

            var content = new FormUrlEncodedContent(values);
            string url = (Environment.GetEnvironmentVariable("FACEBOOK_GRAPH_URL") ?? "http://localhost:5099/").TrimEnd('/') + "/" + path.TrimStart('/');
            var request = method == HttpMethod.Post
                ? new HttpRequestMessage(method, url) { Content = content }
                : new HttpRequestMessage(method, url + (url.Contains('?') ? "&" : "?") + content.ReadAsStringAsync().Result);

            using HttpResponseMessage response = Http.Send(request);
            using JsonDocument document = JsonDocument.Parse(response.Content.ReadAsStream());
            var result = (GraphObject)Read(document.RootElement);
            if (response.IsSuccessStatusCode)
                return result;
            string message = ((dynamic)result).error.message;
            // The Facebook SDK raises OAuth errors as FacebookOAuthException, a subclass of
            // FacebookApiException, and throws on other Graph error answers too. This stub throws
            // the base type, and only on 401.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
                throw new FacebookApiException(message);
            result["error"] = message;
            return result;
        }

        private static object Read(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var graphObject = new GraphObject();
                    foreach (JsonProperty property in element.EnumerateObject())
                        graphObject[property.Name] = Read(property.Value);
                    return graphObject;
                case JsonValueKind.Array:
                    return element.EnumerateArray().Select(Read).ToList();
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    return element.TryGetInt64(out long number) ? number : element.GetDouble();
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return element.GetBoolean();
                default:
                    return null;
            }
        }
    }

    public class FacebookApiException : Exception
    {
        public FacebookApiException(string message) : base(message) { }
    }
}
