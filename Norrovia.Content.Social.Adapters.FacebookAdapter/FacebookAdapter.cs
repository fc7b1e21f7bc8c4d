/*
 * Posts a message to a social network feed through the Facebook SDK's Graph client, reports
 * whether the stored access token still works, and reads likes, shares and per-day comment counts
 * for a published post. Publish, GetMetrics and GetAvailability each build a fresh FacebookClient
 * from the shared AccessToken property, so that token must be stored before any of them can
 * succeed. The feed target comes from FacebookURL through GetPageID and GetPagePath; a blank URL
 * means the authorized user's own feed. RenderAdditionalContent only writes the admin authorize
 * button and setup hints, wiring the button to the editor inputs of the configuration parameters.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using Norrovia.Core.UI.Icons;
using Norrovia.Extensibility.AddIns;
using Norrovia.Extensibility.Editors;
using Norrovia.SystemTools;
using Facebook;

namespace Norrovia.Content.Social.Adapters.FacebookAdapter
{
    /// <summary>
    /// Adapter for publishing messages into Facebook. Implements access by OAuth authorization or benefits from access token if it was already obtained.
    /// </summary>
    [AddInName("Facebook")]
    [AddInDescription("Facebook channel adapter.")]
    public class FacebookAdapter : Adapter
    {
        /// <summary>
        /// Read by no code here except the authorize button, which passes the editor input ids of
        /// this field and of AppSecret, PostAsPage and FacebookURL to the authorization page.
        /// </summary>
        [AddInParameter("Facebook.OverrideAppID")]
        [AddInLabel("App ID")]
        [AddInParameterEditor(typeof(TextParameterEditor), "inputClass=std")]
        public string AppID { get; set; }

        [AddInParameter("Facebook.OverrideAppSecret")]
        [AddInLabel("App secret")]
        [AddInParameterEditor(typeof(TextParameterEditor), "inputClass=std")]
        public string AppSecret { get; set; }

        /// <summary>
        /// Kept hidden from editing; an empty value makes GetAvailability report NotAuthorized.
        /// </summary>
        [AddInParameter("Facebook.AccessToken")]
        [AddInLabel("Access token")]
        [AddInParameterEditor(typeof(HiddenParameterEditor), "")]
        public string AccessToken { get; set; }

        /// <summary>
        /// The last path segment of this URL becomes the feed id; a blank value makes posts go to
        /// "me/feed".
        /// </summary>
        [AddInParameter("Facebook.FacebookURL")]
        [AddInLabel("Facebook URL")]
        [AddInParameterEditor(typeof(TextParameterEditor), "inputClass=std")]
        public string FacebookURL { get; set; }

        [AddInParameter("Facebook.PostAsPage")]
        [AddInLabel("Post as this page")]
        [AddInParameterEditor(typeof(YesNoParameterEditor), "")]
        public bool PostAsPage { get; set; }


        public override KnownIcon Icon
        {
            get
            {
                return KnownIcon.Facebook;
            }
        }

        public FacebookAdapter() { }

        /// <summary>
        /// Throws before any network call when the channel is unavailable or the message fails
        /// validation; otherwise posts once and maps the Graph response to a PublishResult.
        /// </summary>
        public override PublishResult Publish(PublishData data)
        {
            if (!IsAvailable())
                throw new InvalidOperationException("Connection to Facebook is not available or configuration is invalid. Please verify authorizations and try again.");
            if (!CanPublish(data))
                throw new InvalidOperationException("Cannot publish an invalid message. Revise validation errors and try again.");

            FacebookClient client = new FacebookClient(AccessToken);

            dynamic args = new ExpandoObject();

            args.message = data.Body;
            // Link and title are sent only as a pair, so a title without a link is not posted.
            if (!string.IsNullOrEmpty(data.Link))
            {
                args.link = data.Link;
                args.name = data.Title;
            }
            if (!string.IsNullOrEmpty(data.Image))
            {
                args.picture = string.Format("{0}://{1}/Files{2}",
                    Context.Current.Request.Url.Scheme,
                    Context.Current.Request.Url.Host,
                    data.Image);
            }

            string profilePath = this.GetPagePath();

            // The privacy setting is sent only for the user's own feed, never for a page feed.
            if (profilePath == "me/feed")
                args.privacy = new { value = "EVERYONE" };

            dynamic result = client.Post(profilePath, args);

            PublishResult publishResult = new PublishResult();
            // The dynamic result is read as a key/value dictionary; an "error" key marks failure.
            if (result != null && !((IDictionary<string, object>)result).ContainsKey("error"))
            {
                publishResult.Success = true;
                publishResult.StatusText = "Your post has been sent!";
                // This Graph id is what GetMetrics later reads back through
                // request.Post.PublishResult.PostID.
                publishResult.PostID = result.id;
                publishResult.PostLink = string.Empty;
            }
            else
            {
                publishResult.Success = false;
                publishResult.StatusText = result != null ? result.error : string.Empty;
            }
            return publishResult;
        }

        /// <summary>
        /// Throws when the post id is empty or the channel is unavailable, and returns null when
        /// the post lookup itself returns an error.
        /// </summary>
        public override Metrics.PostMetrics GetMetrics(Metrics.PostMetricsRequest request)
        {
            dynamic result;
            // A null or invalid request yields an empty id, which triggers the exception below.
            string postId = request != null && request.IsValid ? request.Post.PublishResult.PostID : string.Empty;
            int totalComments = 0;
            dynamic data = null;
            FacebookPostMetrics metrics = null;
            FacebookClient client = null;
            DateTime filterFrom = DateTime.MinValue;
            DateTime createdDate = DateTime.MinValue;
            DateTime filterTo = DateTime.MaxValue;
            SortedDictionary<DateTime, int> dynamics = null;

            if (string.IsNullOrEmpty(postId))
                throw new InvalidOperationException("Post Id can't be empty. Please set the nonempty value and try again.");

            if (!IsAvailable())
                throw new InvalidOperationException("Connection to Facebook is not available or configuration is invalid. Please verify authorizations and try again.");

            client = new FacebookClient(AccessToken);
            result = client.Get("/" + postId);

            if (result != null && !((IDictionary<string, object>)result).ContainsKey("error"))
            {
                metrics = new FacebookPostMetrics();

                //likes metrics
                data = client.Get("/" + postId + "/likes?summary=1");
                // Likes need a separate request because only its summary carries total_count;
                // without a summary TotalLikes keeps its default.
                if (data != null && !((IDictionary<string, object>)data).ContainsKey("error"))
                {
                    if (data.summary != null && data.summary.total_count != null)
                        metrics.TotalLikes = (int)data.summary.total_count;
                }

                //shares metrics
                if (result.shares != null)
                    metrics.TotalShares = (int)result.shares.count;

                //comments & dynamics metrics
                data = result.comments;
                // Comment metrics are filled only when the post response carries a comments.data
                // list; otherwise TotalComments and Dynamics stay at their defaults.
                if (data != null && data.data != null)
                {
                    dynamics = new SortedDictionary<DateTime, int>();

                    // Without filters the bounds stay at DateTime.MinValue and MaxValue, so every
                    // parsed comment falls in range.
                    if (request.Filters != null)
                    {
                        if (request.Filters.ContainsKey("From"))
                            filterFrom = (DateTime)request.Filters["From"];
                        if (request.Filters.ContainsKey("To"))
                            filterTo = (DateTime)request.Filters["To"];
                    }

                    foreach (dynamic comment in data.data)
                    {
                        if (comment != null && comment.created_time != null)
                        {
                            // totalComments counts every comment with a created_time, even one
                            // that fails to parse or falls outside From/To; only parsed, in-range
                            // comments reach the per-day buckets.
                            if (DateTime.TryParseExact(comment.created_time, "yyyy-MM-ddTHH:mm:ss%K", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out createdDate) && createdDate >= filterFrom && createdDate <= filterTo)
                            {
                                // Truncating to the day, with one millisecond kept, makes all
                                // comments of one calendar day share a key: comments at 10:20 and
                                // 23:59 on the same day give one entry with count 2.
                                createdDate = new DateTime(createdDate.Year, createdDate.Month, createdDate.Day, 0, 0, 0, 1);
                                if (!dynamics.ContainsKey(createdDate))
                                    dynamics.Add(createdDate, 1);
                                else
                                    dynamics[createdDate] += 1;
                            }
                            totalComments++;
                        }
                    }

                    metrics.TotalComments = totalComments;

                    // Buckets come out in date order from the sorted dictionary and overwrite any
                    // same-day keys already in metrics.Dynamics.
                    foreach (KeyValuePair<DateTime, int> pair in dynamics)
                        metrics.Dynamics[pair.Key] = pair.Value;

                }
            }
            return metrics;
        }

        /// <summary>
        /// Probes the token with a cheap "me" lookup; only a FacebookApiException is mapped to
        /// AuthorizationRevoked, and any other exception propagates to the caller.
        /// </summary>
        public override ChannelAvailability GetAvailability()
        {
            ChannelAvailability availability = null;
            if (!string.IsNullOrEmpty(AccessToken))
            {
                try
                {
                    FacebookClient client = new FacebookClient(AccessToken);
                    client.Get("me", new { fields = "name,id" });
                }
                catch (FacebookApiException)
                {
                    availability = new ChannelAvailability(ChannelAvailabilityStatus.AuthorizationRevoked);
                }
            }
            else
            {
                availability = new ChannelAvailability(ChannelAvailabilityStatus.NotAuthorized);
            }
            if (availability == null)
                availability = ChannelAvailability.Available;
            return availability;
        }
        public override IEnumerable<Field> GetFields()
        {
            // Fields are declared in the order title, body text, date and URL.
            return new Field[]{
                new Field(true, 1, 255, "Message title", FieldType.String),
                new Field(true, 1, 10000, "", FieldType.Text),
                new Field(false, 12, 255, "", FieldType.Date),
                new Field(false, 0, 255, "", FieldType.Url)
            };
        }
        public override void RenderAdditionalContent(System.IO.TextWriter output)
        {
            var thisType = GetType();

            output.WriteLine("<table width=\"100%\" class=\"addInConfigurationTable\" border=\"0\" cellspacing=\"2\" cellpadding=\"1\">");
            output.WriteLine("<tr><td style=\"width: 170px\">{0}</td>", Translate.Translate("Authorize"));
            // Each parameter is passed as "#" plus its editor name so the script reads the inputs'
            // current values; doubled braces emit literal braces around the object passed to
            // beginAuthorize.
            output.Write("<td><input style=\"float: left;\" id=\"Facebook.AuthorizeButton\" type=\"button\" onclick=\"Norrovia.SMP.ChannelEdit.beginAuthorize('/Admin/Public/Social/FacebookAuthorization.aspx', {{ AppID: '#{0}', AppSecret: '#{1}', PostAsPage: '#{2}', PageURL: '#{3}' }});\" value=\"{4}\" />",
                Extensibility.AddIns.AddInManager.GetAddInParameterName(thisType.GetProperty("AppID")),
                Extensibility.AddIns.AddInManager.GetAddInParameterName(thisType.GetProperty("AppSecret")),
                Extensibility.AddIns.AddInManager.GetAddInParameterName(thisType.GetProperty("PostAsPage")),
                Extensibility.AddIns.AddInManager.GetAddInParameterName(thisType.GetProperty("FacebookURL")),
                Translate.Translate("Authorize"));
            output.WriteLine("</table>");
            output.WriteLine(GetInformationText());
        }


        private string GetInformationText()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("<ul class=\"os-info\">");
            // Translate substitutes the site root built from the current request's scheme and host
            // for the "%%" placeholder.
            sb.AppendFormat("<li>{0}</li>", Translate.Translate("Please make sure you also enable \"Website with Facebook Login\" in the app settings. The URL must point to the root of this website, e.g. %%.", "%%", string.Format("{0}://{1}", Context.Current.Request.Url.Scheme, Context.Current.Request.Url.Host)));
            sb.AppendFormat("<li>{0}</li>", Translate.Translate("The minimum required user & friend permissions are \"%%\".", "%%", "publish_actions"));
            sb.Append("</ul>");
            return sb.ToString();
        }

        /// <summary>
        /// Cuts a query string, strips trailing slashes and spaces and keeps the last path segment:
        /// "pages/MyPage/12345/" gives "12345", and "MyPage/?ref=x" gives "MyPage"; a null or empty
        /// URL gives an empty string.
        /// </summary>
        public static string GetPageID(string url)
        {
            string pageId = string.Empty;
            if (!string.IsNullOrEmpty(url))
            {
                pageId = url.Split('?')[0].TrimEnd(new char[] { '/', ' ' });
                pageId = pageId.Substring(pageId.LastIndexOf('/') + 1);
            }
            return pageId;
        }

        /// <summary>
        /// Returns "&lt;id&gt;/feed" for a configured page URL and falls back to "me/feed"; Publish
        /// compares against that exact fallback string to decide whether to add privacy.
        /// </summary>
        private string GetPagePath()
        {
            string result = "me/feed";
            string pageId = GetPageID(FacebookURL);

            if (!string.IsNullOrEmpty(pageId))
            {
                result = pageId + "/feed";
            }
            return result;
        }
    }
}
