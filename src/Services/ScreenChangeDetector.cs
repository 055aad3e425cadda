using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Kiosk.Touchless.Share.Interfaces;
using Kiosk.Touchless.Share.Models;
using NLog;

namespace Kiosk.Touchless.Share.Services
{
    /// <summary>
    /// Compares the captured main screen with the defined screens every MillisecondCheckInterval
    /// and raises ScreenChanged when the matching screen changes.
    /// </summary>
    public class ScreenChangeDetector : IScreenChangeDetector
    {
        public event EventHandler<ScreenChangedEventArgs> ScreenChanged;
        public event EventHandler<RunningStateChangedEventArgs> StateChanged;

        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        private readonly ConcurrentDictionary<string, byte[]> _imageDataSets = new ConcurrentDictionary<string, byte[]>();
        private ScreenChangeDetectorConfig _config;
        private IScreenMonitor _screenMonitor;
        private IStateController _stateController;
        private CancellationTokenSource _tokenSource;
        private Task _checkTask;
        private string _currentScreenName;

        public async Task Initialize()
        {
            var container = Provider.IoCProvider.Instance;
            _config = (await container.Resolve<IConfigService>().GetTouchLessConfigAsync()).ScreenChangeDetector;
            // When disabled, nothing else is resolved, so Start and Stop must return early too or
            // they reach null fields.
            if (!_config.Enable)
                return;

            _screenMonitor = container.Resolve<IScreenMonitor>();
            _stateController = container.Resolve<IStateController>();
            // Forwards the controller's state changes with the detector as sender.
            _stateController.StateChanged += (sender, e) => StateChanged?.Invoke(this, e);

            ClearImageDataSets();
            foreach (var screenInfo in _config.DefinedScreenInfos)
            {
                AddImageDataSet(screenInfo.Name, screenInfo.FilePath);
            }
        }

        public void AddImageDataSet(string name, string imagePath)
        {
            // A repeated name replaces the stored image. The raw file bytes are kept and compared,
            // not decoded pixels.
            _imageDataSets[name] = File.ReadAllBytes(imagePath);
        }

        public void ClearImageDataSets()
        {
            _imageDataSets.Clear();
        }

        public Task Start()
        {
            if (!_config.Enable)
                return Task.CompletedTask;

            // Start is called before the loop is launched and Run after it, so subscribers see
            // Starting, then Running.
            _stateController.Start();
            _tokenSource = new CancellationTokenSource();
            var token = _tokenSource.Token;
            _checkTask = Task.Run(() => CheckScreenLoop(token));
            _stateController.Run();
            return Task.CompletedTask;
        }

        public async Task Stop()
        {
            if (!_config.Enable)
                return;

            // Stopping comes before the loop is cancelled and awaited, then Sleep. Sleep succeeds
            // only from Stopping.
            _stateController.Stop();
            _tokenSource.Cancel();
            await _checkTask;
            _stateController.Sleep();
        }

        private async Task CheckScreenLoop(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // A failed capture is logged so that it doesn't end the loop; the next tick
                    // tries again.
                    CheckScreen();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Screen check failed");
                }

                // WhenAny turns a cancelled delay into a normal return instead of a
                // TaskCanceledException, and the while condition then ends the loop.
                await Task.WhenAny(Task.Delay(_config.MillisecondCheckInterval, token));
            }
        }

        private void CheckScreen()
        {
            var capture = _screenMonitor.CaptureMainScreen();
            // Only a byte-for-byte equal capture matches. A capture that matches no image leaves
            // the current screen unchanged and raises nothing.
            var matchName = _imageDataSets.FirstOrDefault(dataSet => dataSet.Value.AsSpan().SequenceEqual(capture)).Key;
            if (matchName == null || matchName == _currentScreenName)
                return;

            var eventArgs = new ScreenChangedEventArgs { LastScreenName = _currentScreenName, CurrentScreenName = matchName };
            // The name is updated before raising, so a handler sees the new state. The first
            // change reports a null LastScreenName.
            _currentScreenName = matchName;
            ScreenChanged?.Invoke(this, eventArgs);
        }
    }
}
