/*
 * Maps three integer properties onto fixed string keys in the inherited Facts store, so all reads
 * and writes go through that one collection.
 */
namespace Norrovia.Content.Social.Adapters.FacebookAdapter
{
    using Norrovia.Content.Social.Metrics;
    using Facebook;

    public class FacebookPostMetrics : PostMetrics
    {
        public int TotalLikes
        {
            // Each getter's key must match its setter's key exactly, or stored counts read back as
            // zero.
            get { return Facts.GetOrDefault("Total likes", 0); }
            set { Facts.AddOrUpdate("Total likes", value); }
        }

        public int TotalShares
        {
            get { return Facts.GetOrDefault("Total shares", 0); }
            set { Facts.AddOrUpdate("Total shares", value); }
        }

        public int TotalComments
        {
            get { return Facts.GetOrDefault("Total comments", 0); }
            set { Facts.AddOrUpdate("Total comments", value); }
        }
    }
}
