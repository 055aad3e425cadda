using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Kiosk.Touchless.Share.Enums;
using Kiosk.Touchless.Share.Interfaces;
using Kiosk.Touchless.Share.Models;
using Kiosk.Touchless.Share.Provider;
using Xunit;

namespace Touchless.Tests;

[Collection("Kiosk")]
public class ServiceTests
{
    /// <summary>
    /// Taking the fixture makes sure the kiosk is initialized and started before these tests run.
    /// </summary>
    public ServiceTests(Kiosk kiosk)
    {
    }

    [Fact]
    public void ContainerHoldsTheEnabledServices()
    {
        // Sorted by name, so only the set of services is asserted, not the registration order.
        var services = IoCProvider.Instance.Resolve<IEnumerable<IService>>().Select(service => service.GetType().Name);

        Assert.Equal(new[] { "AwsAuthService", "ConfigService", "InputGenerateService", "MqttService", "RemoteNavigationService", "RestServer", "ScreenChangeDetector" },
            services.OrderBy(name => name));
        // Each resolve gives a new state controller, so a service holds its own and doesn't share
        // one.
        Assert.NotSame(IoCProvider.Instance.Resolve<IStateController>(), IoCProvider.Instance.Resolve<IStateController>());
    }

    [Fact]
    public async Task ConfigFileIsReadOnceAndPushedToTheSubject()
    {
        var configService = IoCProvider.Instance.Resolve<IConfigService>();
        TouchLessConfig pushed = null;
        // The subject pushes the config when it is read. Assert.Same then proves the pushed and
        // returned objects are one.
        using var subscription = configService.TouchLessConfigSubject.Subscribe(config => pushed = config);

        var config = await configService.GetTouchLessConfigAsync();
        Assert.Same(config, pushed);
        // A second call returning the same instance shows the file is not read again.
        Assert.Same(config, await configService.GetTouchLessConfigAsync());
        Assert.Equal(CommunicationType.MQTT, config.CommunicationType);
        Assert.Equal("localhost:8443", config.MqttBrokerAddress);
        Assert.Equal(TimeSpan.FromMinutes(5), config.TemporaryKeyAliveTime);
        Assert.Equal(new[] { "Home", "Payment" }, config.ScreenChangeDetector.DefinedScreenInfos.Select(screen => screen.Name));
    }

    [Fact]
    public async Task DetectorReportsTheMatchingScreenAndWalksItsStates()
    {
        var detector = IoCProvider.Instance.Resolve<IScreenChangeDetector>();
        var changes = new List<(string Last, string Current)>();
        var states = new List<RunningState>();
        EventHandler<ScreenChangedEventArgs> changed = (sender, e) =>
        {
            lock (changes)
                changes.Add((e.LastScreenName, e.CurrentScreenName));
        };
        detector.ScreenChanged += changed;
        detector.StateChanged += (sender, e) => states.Add(e.CurrentState);
        var screen = Environment.GetEnvironmentVariable("KIOSK_SCREEN");
        try
        {
            // The test screen capture comes from this file, so its bytes equal a defined screen
            // exactly.
            Environment.SetEnvironmentVariable("KIOSK_SCREEN", Path.GetFullPath("Configs/Payment.png"));
            await WaitFor(() => changes.Any(change => change.Current == "Payment"));
            Environment.SetEnvironmentVariable("KIOSK_SCREEN", Path.GetFullPath("Configs/Home.png"));
            await WaitFor(() => changes.Any(change => change.Current == "Home"));
        }
        finally
        {
            // Restored, and the handler removed, even when a wait times out.
            Environment.SetEnvironmentVariable("KIOSK_SCREEN", screen);
            detector.ScreenChanged -= changed;
        }
        // The states list was subscribed after the fixture started the detector, so it holds only
        // this Stop and Start, in that order.
        await detector.Stop();
        await detector.Start();

        Assert.Equal(("Payment", "Home"), changes.Last());
        Assert.Equal(new[] { RunningState.Stopping, RunningState.Sleeping, RunningState.Starting, RunningState.Running }, states);
    }

    private static async Task WaitFor(Func<bool> condition)
    {
        // Waits up to 50 × 100 ms = 5 s; the final check then fails the test if the condition
        // still doesn't hold.
        for (var waited = 0; waited < 50 && !condition(); waited++)
            await Task.Delay(100);
        Assert.True(condition());
    }
}
