// Stand-in of the CMS host's social publishing module: the adapter base class with its validation of
// publish data against the adapter's fields, the publish and availability types, the OAuth base and
// the post metrics types, with only the members that the adapters call.
using System;
using System.Collections.Generic;
using System.IO;
using Norrovia.Core.UI.Icons;

namespace Norrovia.Content.Social
{
    public abstract class Adapter
    {
        public abstract KnownIcon Icon { get; }

        public abstract PublishResult Publish(PublishData data);

        public abstract IEnumerable<Field> GetFields();

        public abstract void RenderAdditionalContent(TextWriter output);

        public virtual ChannelAvailability GetAvailability()
        {
            return ChannelAvailability.Available;
        }

        public virtual Metrics.PostMetrics GetMetrics(Metrics.PostMetricsRequest request)
        {
            return null;
        }

        public bool IsAvailable()
        {
            return GetAvailability().Status == ChannelAvailabilityStatus.Available;
        }

        public bool CanPublish(PublishData data)
        {
            foreach (Field field in GetFields())
            {
                string value;
                switch (field.Type)
                {
                    case FieldType.Message:
                    case FieldType.Text: value = data.Body; break;
                    case FieldType.String: value = data.Title; break;
                    case FieldType.Link:
                    case FieldType.Url: value = data.Link; break;
                    case FieldType.Image: value = data.Image; break;
                    default: continue;
                }
                if (string.IsNullOrEmpty(value) ? field.Required : value.Length < field.MinLength || value.Length > field.MaxLength)
                    return false;
            }
            return true;
        }
    }

    public class PublishData
    {
        public string Title { get; set; }
        public string Body { get; set; }
        public string Link { get; set; }
        public string Image { get; set; }
    }

    public class PublishResult
    {
        public bool Success { get; set; }
        public string StatusText { get; set; }
        public string PostID { get; set; }
        public string PostLink { get; set; }
    }

    public class Post
    {
        public PublishResult PublishResult { get; set; }
    }

    public enum FieldType { Message, Link, Image, String, Text, Date, Url }

    public class Field
    {
        public Field(bool required, int minLength, int maxLength, string name, FieldType type)
        {
            Required = required;
            MinLength = minLength;
            MaxLength = maxLength;
            Name = name;
            Type = type;
        }

        public bool Required { get; }
        public int MinLength { get; }
        public int MaxLength { get; }
        public string Name { get; }
        public FieldType Type { get; }
    }

    public enum ChannelAvailabilityStatus { Available, NotAuthorized, AuthorizationRevoked }

    public class ChannelAvailability
    {
        public static readonly ChannelAvailability Available = new ChannelAvailability(ChannelAvailabilityStatus.Available);

        public ChannelAvailability(ChannelAvailabilityStatus status) { Status = status; }

        public ChannelAvailabilityStatus Status { get; }
    }
}

namespace Norrovia.Content.Social.Adapters.OAuth
{
    public abstract class OAuthSocial
    {
        public abstract string RequestToken { get; }
        public abstract string Authorize { get; }
        public abstract string AccessToken { get; }
    }
}

namespace Norrovia.Content.Social.Metrics
{
    public class PostMetrics
    {
        public FactStore Facts { get; } = new FactStore();

        public IDictionary<DateTime, int> Dynamics { get; } = new Dictionary<DateTime, int>();
    }

    public class FactStore : Dictionary<string, object>
    {
        public T GetOrDefault<T>(string key, T defaultValue)
        {
            return TryGetValue(key, out object value) ? (T)value : defaultValue;
        }

        public void AddOrUpdate(string key, object value)
        {
            this[key] = value;
        }
    }

    public class PostMetricsRequest
    {
        public Post Post { get; set; }

        public IDictionary<string, object> Filters { get; set; }

        public bool IsValid { get { return Post != null && Post.PublishResult != null; } }
    }
}
