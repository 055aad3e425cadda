using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using Amazon;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;
using Autofac;
using Kiosk.Touchless.Share.Enums;
using Kiosk.Touchless.Share.Interfaces;
using Kiosk.Touchless.Share.Models;
using Kiosk.Touchless.Share.Provider;
using Kiosk.Touchless.Share.Services;
using MQTTnet;
using NLog;
using Xunit;

namespace Touchless.Tests;

[Collection("Kiosk")]
public class SessionTests
{
    private readonly Kiosk _kiosk;

    public SessionTests(Kiosk kiosk) => _kiosk = kiosk;

    private async Task<Dictionary<string, AttributeValue>> StoredCredential(string shortId)
    {
        var config = await _kiosk.Application.Config;
        using var client = new AmazonDynamoDBClient(config.AccessKeyId, config.SecretAccessKey, RegionEndpoint.GetBySystemName(config.AwsRegion));
        // Stored items live in the "TouchLessAuth" table keyed by UniqueId, which is the shortId.
        var response = await client.GetItemAsync("TouchLessAuth", new Dictionary<string, AttributeValue> { ["UniqueId"] = new AttributeValue { S = shortId } });
        return response.Item;
    }

    /// <summary>
    /// Subscribes before sending so a fast reply isn't missed. Waits at most 5 s and always
    /// unsubscribes.
    /// </summary>
    private async Task<ReceiveControlCommandEvent> NextCommand(Func<Task> send)
    {
        var received = new TaskCompletionSource<ReceiveControlCommandEvent>();
        EventHandler<ReceiveControlCommandEvent> handler = (sender, e) => received.TrySetResult(e);
        _kiosk.Application.ReceivedCommandEvent += handler;
        try
        {
            await send();
            return await received.Task.WaitAsync(TimeSpan.FromSeconds(5));
        }
        finally
        {
            _kiosk.Application.ReceivedCommandEvent -= handler;
        }
    }

    [Fact]
    public async Task StartOpensASessionWithAnStsCredential()
    {
        var config = await _kiosk.Application.Config;
        var credential = await _kiosk.Credential();

        Assert.True(_kiosk.Application.IsInitialized);
        // The session Id starts with WebClient_ and the account key id, while the phone gets a
        // temporary STS key, never the account's own.
        Assert.StartsWith("WebClient_" + config.AccessKeyId, credential["Id"]);
        Assert.Equal("touchless/" + config.AccessKeyId + "/", credential["TopicPath"]);
        Assert.NotEqual(config.AccessKeyId, credential["AccessKeyId"]);
        Assert.False(string.IsNullOrEmpty(credential["SessionToken"]));
        // This subscription is how the kiosk learns that a phone with this Id has disconnected.
        Assert.True(await _kiosk.Logged("Subscribe topic:$aws/events/presence/disconnected/" + credential["Id"]));
    }

    [Fact]
    public async Task ShortLinkStoresTheCredentialUnderItsId()
    {
        var url = await _kiosk.Application.GetCurrentUrl();
        var shortId = HttpUtility.ParseQueryString(new Uri(url).Query)["shortId"];

        // The short link is WebClientUrl + "?shortId=" with nothing else added.
        Assert.Equal((await _kiosk.Application.Config).WebClientUrl + "?shortId=" + shortId, url);
        var item = await StoredCredential(shortId);
        var credential = await _kiosk.Credential();
        Assert.Equal(shortId, item["UniqueId"].S);
        // Timespan holds Unix seconds from within the last minute.
        Assert.InRange(long.Parse(item["Timespan"].N), DateTimeOffset.Now.ToUnixTimeSeconds() - 60, DateTimeOffset.Now.ToUnixTimeSeconds());
        // Every long-link property is stored as a string attribute under the same name.
        Assert.All(credential, property => Assert.Equal(property.Value, item[property.Key].S));
    }

    [Fact]
    public async Task LongLinkGivesBackEachCredentialPropertyExactly()
    {
        var url = await _kiosk.Application.GetCurrentUrl();
        var item = await StoredCredential(HttpUtility.ParseQueryString(new Uri(url).Query)["shortId"]);
        var credential = await _kiosk.Credential();

        // The keys are compared in order, so the link's parameter order is part of the check.
        Assert.Equal(new[] { "AccessKeyId", "SecretAccessKey", "SessionToken", "Id", "Type", "ClientType", "TopicPath" }, credential.Keys);
        Assert.All(credential, property => Assert.Equal(item[property.Key].S, property.Value));
    }

    [Fact]
    public async Task PhoneCommandsReachTheInputAndMalformedOnesAreDropped()
    {
        await using var phone = await Phone.Connect(_kiosk);

        // Invalid JSON, an empty payload and an unknown numeric code are sent first. None of them
        // may raise a command, so the first one received must be the MouseMove.
        await phone.Send("{not json");
        await phone.Send("");
        await phone.Send("{\"Type\":\"ControlCommand\",\"Code\":99}");
        var received = await NextCommand(() => phone.Send("{\"Type\":\"MouseMove\",\"MouseMovement\":{\"StartPoint\":{\"X\":1,\"Y\":2},\"EndPoint\":{\"X\":30,\"Y\":40}}}"));

        Assert.True(await _kiosk.Logged("Failed to deserialize object from received message"));
        Assert.True(await _kiosk.Logged("Unknown control code recived, code: 99"));
        Assert.Equal(CommandType.MouseMove, received.Command.Type);
        // Log lines are "<logger short name> <message>", per the Kiosk memory target layout.
        Assert.True(await _kiosk.Logged("InputGenerateService Mouse move from (1, 2) to (30, 40)"));
        await NextCommand(() => phone.Send("{\"Type\":\"TextKeyIn\",\"InputText\":\"hello\"}"));
        Assert.True(await _kiosk.Logged("InputGenerateService Text key in: hello"));
    }

    [Fact]
    public async Task StartSessionSoftResetsAndEndSessionStartsANewSession()
    {
        await using var phone = await Phone.Connect(_kiosk);

        var started = await NextCommand(() => phone.Send("{\"Type\":\"ControlCommand\",\"Code\":\"StartSession\"}"));
        Assert.Equal(ControlCode.StartSession, started.Command.Code);
        Assert.True(await _kiosk.Logged("InputGenerateService Soft reset"));

        // Registered before EndSession so the new session can't start unseen.
        var session = _kiosk.Next(ApplicationState.NewSessionStart);
        await phone.Send("{\"Type\":\"ControlCommand\",\"Code\":\"EndSession\"}");
        await session;
        Assert.NotEqual(phone.Id, (await _kiosk.Credential())["Id"]);
    }

    [Fact]
    public async Task PhoneLeavingStartsANewSession()
    {
        await using var phone = await Phone.Connect(_kiosk);

        // Leave itself waits for the new session, because this phone's session is still current.
        await phone.Leave();

        Assert.NotEqual(phone.Id, (await _kiosk.Credential())["Id"]);
    }

    [Fact]
    public async Task DroppedConnectionAbortsAndTheReconnectStartsANewSession()
    {
        // Reads the private _mqttClient field by name; renaming it breaks this test.
        var mqttService = IoCProvider.Instance.Resolve<IEnumerable<ICommunicationService>>().OfType<MqttService>().Single();
        var kioskClient = (IMqttClient)typeof(MqttService).GetField("_mqttClient", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mqttService);
        var before = (await _kiosk.Credential())["Id"];
        var aborted = _kiosk.Next(ApplicationState.SessionAbort);
        // 40 s, because the abort and the reconnect take longer than the default 20 s.
        var session = _kiosk.Next(ApplicationState.NewSessionStart, 40);
        var config = await _kiosk.Application.Config;
        var timeUrl = config.InternetTimeUrl;
        // The reconnect goes on when its time check finds no network.
        config.InternetTimeUrl = "https://localhost:1/";
        try
        {
            // A client that connects under the kiosk's client id takes its connection over.
            using var takeover = await Kiosk.Connect(kioskClient.Options.ClientId);
            await aborted;
            await session;
            await takeover.DisconnectAsync();
        }
        finally
        {
            // Restored in the finally so later tests check time against the real URL.
            config.InternetTimeUrl = timeUrl;
        }

        Assert.NotEqual(before, (await _kiosk.Credential())["Id"]);
    }

    [Fact]
    public async Task IdleTimeoutAfterACommandRefreshesTheCredential()
    {
        var config = await _kiosk.Application.Config;
        var idleTimeout = config.IdleTimeout;
        await using var phone = await Phone.Connect(_kiosk);
        // Shortened only after the phone is connected, so the connect itself isn't cut off. The
        // Click then starts the 1 s idle wait.
        config.IdleTimeout = TimeSpan.FromSeconds(1);
        try
        {
            var session = _kiosk.Next(ApplicationState.NewSessionStart, 10);
            await NextCommand(() => phone.Send("{\"Type\":\"Click\"}"));
            await session;
        }
        finally
        {
            config.IdleTimeout = idleTimeout;
        }

        Assert.NotEqual(phone.Id, (await _kiosk.Credential())["Id"]);
    }

    [Fact]
    public async Task StopEndsTheSession()
    {
        await using var phone = await Phone.Connect(_kiosk);

        await _kiosk.Application.Stop();
        var received = false;
        EventHandler<ReceiveControlCommandEvent> handler = (sender, e) => received = true;
        _kiosk.Application.ReceivedCommandEvent += handler;
        await phone.Send("{\"Type\":\"Click\"}");
        // After Stop, a command sent by the phone must not arrive within 1.5 s.
        await Task.Delay(1500);
        _kiosk.Application.ReceivedCommandEvent -= handler;

        Assert.False(received);
        // Started again and awaited, so the tests that share the fixture find a running kiosk.
        var session = _kiosk.Next(ApplicationState.NewSessionStart);
        await _kiosk.Application.Start();
        await session;
    }

    [Fact]
    public async Task RestRequestSendsTheNamedScreenConfigToThePhone()
    {
        await using var phone = await Phone.Connect(_kiosk);
        using var http = new HttpClient();

        foreach (var name in new[] { "", "NoSuchScreen", "Payment" })
            Assert.True((await http.GetAsync("http://localhost:8800/sendScreenConfig?screenName=" + name)).IsSuccessStatusCode);
        Assert.Equal(System.Net.HttpStatusCode.NotFound, (await http.GetAsync("http://localhost:8800/other")).StatusCode);
        for (var waited = 0; waited < 50 && phone.Responses.Count == 0; waited++)
            await Task.Delay(100);
        // An extra 500 ms lets any second response arrive before Assert.Single checks for it.
        await Task.Delay(500);

        var response = Assert.Single(phone.Responses);
        Assert.Contains("\"Name\":\"Payment\"", response);
        Assert.Contains("\"Type\":\"Wait\"", response);
        Assert.True(await _kiosk.Logged("Screen config 'NoSuchScreen' not found"));
    }

    [Fact]
    public async Task CrossPlatformTargetWritesTheLogFile()
    {
        var message = "log file check " + Guid.NewGuid();
        LogManager.GetCurrentClassLogger().Info(message);
        LogManager.Flush();

        // Path.Combine returns the Documents path as is when it is rooted; the base directory is
        // used only when it isn't.
        var folder = Path.Combine(AppContext.BaseDirectory, Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
        // The name uses the local date, so a run across midnight can look in the wrong day's file.
        var file = Path.Combine(folder, $"NextGen.Touchless.{DateTime.Now:yyyy-MM-dd}.log");
        Assert.Contains(message, File.ReadAllText(file));
    }
}
