/*
 * Gives the channel's OAuth token address; reading the request-token or authorize address throws
 * NotSupportedException, so only the token step is usable.
 */
using Norrovia.Content.Social.Adapters.OAuth;
using System;

namespace Norrovia.Content.Social.Adapters.GooglePlusAdapter
{
	public class GooglePlusClient : OAuthSocial
	{
		public override string RequestToken { get { throw new NotSupportedException(); } }

		public override string Authorize { get { throw new NotSupportedException(); } }

		public override string AccessToken { get { return "https://accounts.google.com/o/oauth2/token"; } }
	}
}
