/*
 * Checks GooglePlusAdapter and its OAuth client without any network call: the declared fields, the
 * admin script it writes, and which endpoint addresses the client exposes.
 */
using System;
using System.IO;
using System.Linq;
using Norrovia.Content.Social;
using Norrovia.Content.Social.Adapters.GooglePlusAdapter;
using Xunit;

public class GooglePlusTests
{
    [Fact]
    public void GetFieldsGivesMessageLinkAndImage()
    {
        var fields = new GooglePlusAdapter().GetFields().Select(f => (f.Type, f.Required, f.MinLength, f.MaxLength));

        Assert.Equal(new[] { (FieldType.Message, true, 1, 10000), (FieldType.Link, false, 12, 255), (FieldType.Image, false, 0, 255) }, fields);
    }

    [Theory]
    [InlineData(null, false)]
    [InlineData("", false)]
    [InlineData("refresh-token", true)]
    public void RenderAdditionalContentPassesParameterInputsAndSignalsStoredToken(string refreshToken, bool success)
    {
        var output = new StringWriter();
        new GooglePlusAdapter { RefreshToken = refreshToken }.RenderAdditionalContent(output);

        Assert.Contains("GooglePlusAuthorization.aspx', { ClientID: '#GooglePlus.ClientID', SecretKey: '#GooglePlus.SecretKey' });", output.ToString());
        // The success call is expected only when a refresh token is stored; null and empty both
        // count as none.
        Assert.Equal(success, output.ToString().Contains("Norrovia.SMP.ChannelEdit.onSuccess();"));
    }

    [Fact]
    public void ClientGivesOnlyTheTokenAddress()
    {
        var client = new GooglePlusClient();

        Assert.Equal("https://accounts.google.com/o/oauth2/token", client.AccessToken);
        // Only the token endpoint is supported, so the request-token and authorize members are
        // expected to throw.
        Assert.Throws<NotSupportedException>(() => client.RequestToken);
        Assert.Throws<NotSupportedException>(() => client.Authorize);
    }
}
