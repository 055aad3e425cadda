using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Kiosk.Touchless.Share.Enums;
using Kiosk.Touchless.Share.Services;
using MQTTnet;
using NLog;
using NLog.Targets;
using Xunit;

namespace Touchless.Tests;

/// <summary>
/// xUnit creates one Kiosk for every test class in the "Kiosk" collection and shares it between
/// them.
/// </summary>
[CollectionDefinition("Kiosk")]
public class KioskCollection : ICollectionFixture<Kiosk>
{
}

/// <summary>
/// The kiosk as the start program joins it: one Initialize and Start for the test process, against
/// the stand-ins that the README's test command starts.
/// </summary>
public class Kiosk : IAsyncLifetime
{
    public ApplicationService Application => ApplicationService.Instance;
    public MemoryTarget Log { get; } = new MemoryTarget { Layout = "${logger:shortName=true} ${message}" };

    public async Task InitializeAsync()
    {
        // Relative paths such as "Configs/Payment.png" resolve against the test output folder.
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        var configuration = LogManager.Configuration;
        // The memory target is added to the loaded configuration, and assigning it back makes NLog
        // apply the new rule.
        configuration.AddRuleForAllLevels(Log);
        LogManager.Configuration = configuration;

        // The wait is registered before Start so the first NewSessionStart can't fire unseen.
        var session = Next(ApplicationState.NewSessionStart);
        await Application.Initialize();
        await Application.Start();
        await session;
    }

    public Task DisposeAsync() => Task.CompletedTask;

    /// <summary>
    /// Resolves on the first matching state raised after this call, then unsubscribes. After the
    /// timeout the task fails with a TimeoutException, so call it before the action that causes the
    /// state.
    /// </summary>
    public Task Next(ApplicationState wanted, int seconds = 20)
    {
        var reached = new TaskCompletionSource();
        EventHandler<ApplicationState> handler = null;
        handler = (sender, state) =>
        {
            if (state != wanted)
                return;
            Application.StateChangeEvent -= handler;
            reached.TrySetResult();
        };
        Application.StateChangeEvent += handler;
        return reached.Task.WaitAsync(TimeSpan.FromSeconds(seconds));
    }

    /// <summary>The current session's credential, read back from the long link.</summary>
    public async Task<Dictionary<string, string>> Credential()
    {
        var config = await Application.Config;
        // The shared config is switched only for this read, so the URL carries the full credential
        // instead of a shortId. The finally restores it even when the read throws.
        config.EnableLongCredentials = true;
        try
        {
            var query = HttpUtility.ParseQueryString(new Uri(await Application.GetCurrentUrl()).Query);
            return query.AllKeys.ToDictionary(key => key, key => query[key]);
        }
        finally
        {
            config.EnableLongCredentials = false;
        }
    }

    public async Task<bool> Logged(string text, int seconds = 5)
    {
        // Polls every 100 ms, so seconds × 10 checks: 5 s gives 50.
        for (var waited = 0; waited < seconds * 10; waited++)
        {
            // ToArray snapshots the lines because the logger keeps adding them from other threads.
            if (Log.Logs.ToArray().Any(line => line.Contains(text)))
                return true;
            await Task.Delay(100);
        }
        return false;
    }

    public static async Task<IMqttClient> Connect(string clientId)
    {
        var client = new MqttClientFactory().CreateMqttClient();
        await client.ConnectAsync(new MqttClientOptionsBuilder()
            .WithClientId(clientId)
            .WithWebSocketServer(o => o.WithUri("wss://localhost:8443/mqtt"))
            .Build());
        return client;
    }
}

/// <summary>The phone: an MQTT client on the current session's topics, under the link's Id.</summary>
public class Phone : IAsyncDisposable
{
    private readonly Kiosk _kiosk;
    private IMqttClient _client;

    public string Id { get; private set; }
    public string RequestTopic { get; private set; }
    public List<string> Responses { get; } = new List<string>();

    private Phone(Kiosk kiosk) => _kiosk = kiosk;

    public static async Task<Phone> Connect(Kiosk kiosk)
    {
        var credential = await kiosk.Credential();
        var phone = new Phone(kiosk) { Id = credential["Id"] };
        // The client id is the session Id, the same id the kiosk's presence subscription uses.
        phone._client = await Kiosk.Connect(phone.Id);
        phone._client.ApplicationMessageReceivedAsync += e =>
        {
            // The handler runs on the MQTT client's thread while tests read the list.
            lock (phone.Responses)
                phone.Responses.Add(e.ApplicationMessage.ConvertPayloadToString());
            return Task.CompletedTask;
        };
        // Topics are TopicPath + Id + "/response" or "/request", e.g. "touchless/<key
        // id>/WebClient_…/request".
        await phone._client.SubscribeAsync(credential["TopicPath"] + phone.Id + "/response");
        phone.RequestTopic = credential["TopicPath"] + phone.Id + "/request";
        return phone;
    }

    public Task Send(string message) => _client.PublishStringAsync(RequestTopic, message, MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce);

    /// <summary>Leaving ends the kiosk's session when it is still this phone's.</summary>
    public async Task Leave()
    {
        // Checked before disconnecting: if the session has already moved on, no new one follows
        // and waiting would time out.
        var current = (await _kiosk.Credential())["Id"] == Id;
        var session = _kiosk.Next(ApplicationState.NewSessionStart);
        await _client.DisconnectAsync();
        if (current)
            await session;
    }

    public async ValueTask DisposeAsync()
    {
        // Skips Leave when the test has already left or the connection dropped.
        if (_client.IsConnected)
            await Leave();
        _client.Dispose();
    }
}
