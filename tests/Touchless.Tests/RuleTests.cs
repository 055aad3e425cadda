using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Kiosk.Touchless.Share;
using Kiosk.Touchless.Share.AwsIOTMqttOverWebsockets.Model;
using Kiosk.Touchless.Share.Constants;
using Kiosk.Touchless.Share.Enums;
using Kiosk.Touchless.Share.Extensions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Touchless.Tests;

public class RuleTests
{
    [Fact]
    public void StateControllerWalksTheCycleAndRefusesEveryOtherStep()
    {
        var controller = new StateController();
        var states = new System.Collections.Generic.List<RunningState>();
        controller.StateChanged += (sender, e) => states.Add(e.CurrentState);

        // From Sleeping, only Start is allowed.
        Assert.Throws<Exception>(controller.Run);
        Assert.Throws<Exception>(controller.Stop);
        Assert.Equal("Only can sleep when it's in stopping", Assert.Throws<Exception>(controller.Sleep).Message);
        // A new controller starts out Sleeping.
        Assert.True(controller.IsSleeping());
        controller.Start();
        Assert.Throws<Exception>(controller.Start);
        Assert.True(controller.IsStarting());
        controller.Run();
        Assert.Throws<Exception>(controller.Sleep);
        Assert.True(controller.IsRunning());
        controller.Stop();
        Assert.Throws<Exception>(controller.Run);
        Assert.True(controller.IsStopping());
        controller.Sleep();

        Assert.True(controller.IsSleeping());
        // Refused steps raise no StateChanged, so only the four accepted transitions are recorded,
        // in cycle order.
        Assert.Equal(new[] { RunningState.Starting, RunningState.Running, RunningState.Stopping, RunningState.Sleeping }, states);
    }

    [Fact]
    public void AesRoundTripsAndGivesEmptyForWhatCannotBeDecrypted()
    {
        var key = ConfigConstant.AesKey.ToNormalString();
        var encrypted = "kiosk secret ✓".AesEncrypt(key);

        Assert.NotEqual("kiosk secret ✓", encrypted);
        Assert.Equal("kiosk secret ✓", encrypted.AesDecrypt(key));
        // A wrong key and non-Base64 input both give "" instead of throwing.
        Assert.Equal("", encrypted.AesDecrypt("another key"));
        Assert.Equal("", "not base64!".AesDecrypt(key));
    }

    [Fact]
    public void MqttUrlCarriesTheSignatureVersion4OfItsOwnQuery()
    {
        var connection = new AwsMqttConnection
        {
            Region = "eu-west-1", AccessKey = "AKIDEXAMPLE", SecretKey = "wJalrXUtnFEMI/K7MDENG+bPxRfiCYEXAMPLEKEY", Host = "example-ats.iot.eu-west-1.amazonaws.com"
        };

        var url = new Uri(connection.SignRequestUrl());
        var query = HttpUtility.ParseQueryString(url.Query);
        var amzDate = query["X-Amz-Date"];
        // The first 8 characters (yyyyMMdd) are the credential-scope date.
        var date = amzDate.Substring(0, 8);
        Assert.Equal("wss", url.Scheme);
        Assert.Equal("/mqtt", url.AbsolutePath);
        // The timestamp must be current UTC, not local time, to within a minute.
        Assert.True(DateTime.ParseExact(amzDate, "yyyyMMddTHHmmssZ", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal) > DateTime.UtcNow.AddMinutes(-1));

        // The signed part is everything between '?' and "&X-Amz-Signature=".
        var signedQuery = url.Query.Substring(1, url.Query.IndexOf("&X-Amz-Signature=", StringComparison.Ordinal) - 1);
        // The slashes in the credential must reach the URL escaped as %2F.
        Assert.Equal("X-Amz-Algorithm=AWS4-HMAC-SHA256&X-Amz-Credential=AKIDEXAMPLE%2F" + date + "%2Feu-west-1%2Fiotdevicegateway%2Faws4_request" +
                     "&X-Amz-Date=" + amzDate + "&X-Amz-SignedHeaders=host", signedQuery);
        var canonicalRequest = string.Join("\n", "GET", "/mqtt", signedQuery, "host:" + connection.Host, "", "host",
            "e3b0c44298fc1c149afbf4c8996fb92427ae41e4649b934ca495991b7852b855");
        var stringToSign = string.Join("\n", "AWS4-HMAC-SHA256", amzDate, date + "/eu-west-1/iotdevicegateway/aws4_request",
            Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(canonicalRequest))));
        // Recomputed with an HMACSHA256 instance, not the static HashData the class calls, so the
        // check doesn't share code with it.
        byte[] Hmac(byte[] key, string data) => new HMACSHA256(key).ComputeHash(Encoding.UTF8.GetBytes(data));
        var signingKey = Hmac(Hmac(Hmac(Hmac(Encoding.UTF8.GetBytes("AWS4" + connection.SecretKey), date), "eu-west-1"), "iotdevicegateway"), "aws4_request");

        Assert.Equal(Convert.ToHexStringLower(Hmac(signingKey, stringToSign)), query["X-Amz-Signature"]);
    }
}
