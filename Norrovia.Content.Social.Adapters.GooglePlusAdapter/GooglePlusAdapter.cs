/*
 * Defines a social channel add-in whose settings are a client ID, a secret key and a refresh token
 * kept in a hidden editor. It returns the post field list and renders admin HTML whose button
 * passes the client ID and secret key field selectors to a client-side authorize script. Once a
 * refresh token has been stored, the rendered output also calls that script's success handler.
 */
using Norrovia.Core.UI.Icons;
using Norrovia.Extensibility;
using Norrovia.Extensibility.AddIns;
using Norrovia.Extensibility.Editors;
using Norrovia.SystemTools;
using System;
using System.Collections.Generic;
using System.IO;

namespace Norrovia.Content.Social.Adapters.GooglePlusAdapter
{
	[AddInName("GooglePlus"), AddInDescription("GooglePlus channel adapter."), AddInActive(false)]
	public class GooglePlusAdapter : Adapter
	{
		[AddInParameter("GooglePlus.ClientID"), AddInLabel("Client ID"), AddInParameterEditor(typeof(TextParameterEditor), "inputClass=std")]
		public string ClientID { get; set; }

		[AddInParameter("GooglePlus.SecretKey"), AddInLabel("Secret Key"), AddInParameterEditor(typeof(TextParameterEditor), "inputClass=std")]
		public string SecretKey { get; set; }

		[AddInParameter("GooglePlus.RefreshToken"), AddInLabel("RefreshToken"), AddInParameterEditor(typeof(HiddenParameterEditor), "")]
		public string RefreshToken { get; set; }

		public override KnownIcon Icon { get { return KnownIcon.SocialGooglePlus; } }

		public override Norrovia.Content.Social.PublishResult Publish(Norrovia.Content.Social.PublishData data)
		{
			return null;
		}

		public override IEnumerable<Norrovia.Content.Social.Field> GetFields()
		{
			return new[] 
			{
				new Field(true, 1, 10000, string.Empty, FieldType.Message),
				new Field(false, 12, 255, string.Empty, FieldType.Link),
				new Field(false, 0, 255, string.Empty, FieldType.Image)
			};
		}

		public override void RenderAdditionalContent(TextWriter output)
		{
			Type addInType = typeof(GooglePlusAdapter);
			// A non-empty refresh token means authorization already finished; a null or empty one
			// leaves out the success script.
			bool authorized = !string.IsNullOrEmpty(RefreshToken);

			output.WriteLine("<table>");
			output.WriteLine("<tr><td style=\"width: 170px\">{0}</td>", Translate.Translate("Authorize"));
			// Doubled braces write a literal JavaScript object. Each value is '#' plus the
			// parameter name resolved from the property's attribute, so it follows any change to
			// that attribute.
			output.Write("<td><input style=\"float: left;\" id=\"GooglePlus.AuthorizeButton\" type=\"button\" onclick=\"Norrovia.SMP.ChannelEdit.beginAuthorize('/Admin/Public/Social/GooglePlusAuthorization.aspx', {{ ClientID: '#{0}', SecretKey: '#{1}' }});\" value=\"{2}\" />",
				AddInManager.GetAddInParameterName(addInType.GetProperty("ClientID")),
				AddInManager.GetAddInParameterName(addInType.GetProperty("SecretKey")),
				Translate.Translate("Authorize"));

			output.WriteLine("</table>");

			if(authorized)
				output.WriteLine("<script type=\"text/javascript\">Norrovia.SMP.ChannelEdit.onSuccess();</script>");
		}
	}
}
