using Kiosk.Touchless.Share.Constants;
using Kiosk.Touchless.Share.Enums;
using Kiosk.Touchless.Share.Interfaces;
using Kiosk.Touchless.Share.Models;
using Kiosk.Touchless.Share.Provider;

using Autofac;

using NLog;
using Amazon;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Linq;

using Newtonsoft.Json;

using System.Threading;
using System.Threading.Tasks;

namespace Kiosk.Touchless.Share.Services
{
    public class ApplicationService
    {
        public bool IsInitialized { get; set; } = false;

        /// <summary>
        /// Null until Initialize() has resolved the config service. Each read calls the service
        /// again rather than returning the cached _touchLessConfig.
        /// </summary>
        public Task<TouchLessConfig> Config => _configService?.GetTouchLessConfigAsync();

        public EventHandler<ApplicationState> StateChangeEvent;
        public EventHandler<ReceiveControlCommandEvent> ReceivedCommandEvent;

        private ApplicationService() { }

        /// <summary>
        /// Lazy creation without locking, so two threads on the first access could each build an
        /// instance.
        /// </summary>
        public static ApplicationService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ApplicationService();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Order matters. Required services are checked first, every IService is initialized before
        /// config is read, and the communication service is picked from config before its events
        /// are hooked. The timer is created last, so no refresh can fire before handlers exist.
        /// </summary>
        public async Task Initialize()
        {
            _container = IoCProvider.Instance;

            CheckNecessaryService();

            IEnumerable<IService> services = _container.Resolve<IEnumerable<IService>>();
            IEnumerable<Task> taskList = services.Select(service => service.Initialize());
            // All services initialize concurrently. One faulting task makes this await throw, and
            // IsInitialized then stays false.
            await Task.WhenAll(taskList);

            _touchLessConfig = await _configService.GetTouchLessConfigAsync();

            AssignCommunicationService();

            // Base lifetime for the refresh timer. The credential itself is requested for twice
            // this.
            _tempCredentialTimeout = _touchLessConfig.TemporaryKeyAliveTime;

            await SubscribeToAndStartChangeDetector();

            _logger.Info("All services have initialized");

            _communicationService.ReceiveEvent += ReceiveEvent;
            _communicationService.ClientDisconnectEvent += ClientDisconnectEvent;
            _communicationService.CommunicationStateChangeEvent += CommunicationStateChangeEvent;

            // Created disarmed. It is only armed by StartNewSession or by command handling.
            _credentialRefreshTimer = new Timer(RefreshTempCredential);

            // init other things
            _webClientUrl = _touchLessConfig.WebClientUrl;

            IsInitialized = true;
        }

        public async Task Start()
        {
            if (!IsInitialized)
            {
                string message = "Please execute Initialize() before start use this service";
                _logger.Error(message);
                throw new Exception(message);
            }

            await StartNewSession();
        }

        public async Task Stop()
        {
            if (!IsInitialized)
            {
                string message = "Please execute Initialize() before start use this service";
                _logger.Error(message);
                throw new Exception(message);
            }

            await _communicationService.EndSession();
        }

        public async Task<string> GetCurrentUrl()
        {
            if (!IsInitialized)
            {
                string message = "Please execute Initialize() before start use this service";
                _logger.Error(message);
                throw new Exception(message);
            }

            AwsAccessInfo credential = _currentCredential as AwsAccessInfo;
            if (credential == null)
            {
                string message = "Need AwsAccessInfo type as Credential";
                _logger.Error(message);
                throw new NullReferenceException(message);
            }

            if (string.IsNullOrEmpty(_webClientUrl))
            {
                string message = "Web client url is null or empty";
                _logger.Error(message);
                throw new NullReferenceException(message);
            }

            string url = _webClientUrl + "?";

            // Long mode puts every public property of the credential into the query string,
            // each value escaped. Short mode stores them under a fresh id and puts only that id in the
            // link.
            if (_touchLessConfig.EnableLongCredentials)
            {
                // append credential on the url
                PropertyInfo[] properties = credential.GetType().GetProperties();

                foreach (var item in properties)
                {
                    string propertyName = item.Name;
                    string propertyValue = (item.GetValue(credential, null)).ToString();

                    url += propertyName + "=" + Uri.EscapeDataString(propertyValue) + "&";
                }

                // remove last '&'
                url = url.Remove(url.Length - 1, 1);
            }
            else
            {
                // Generate a unique ID as alias of credential on the url
                string uniqueId = Guid.NewGuid().ToString();
                // An upload failure is only logged, so the link is still returned.
                await UploadCurrentCredentials(uniqueId);
                url += ShortIdConstant.ShortId + "=" + uniqueId;
            }

            return url;
        }

        private void CheckNecessaryService()
        {
            _container.TryResolve(out _configService);
            if (_configService == null)
            {
                string message = "Cannot correctly load IConfigService";

                _logger.Error(message);

                throw new NullReferenceException(message);
            }

            _container.TryResolve(out _authService);
            if (_authService == null)
            {
                string message = "IoC failed load IAuthService";

                _logger.Error(message);

                throw new NullReferenceException(message);
            }

            IEnumerable<ICommunicationService> communicationService = _container.Resolve<IEnumerable<ICommunicationService>>();
            if (!communicationService.Any())
            {
                string message = "IoC failed load ICommunicationService";

                _logger.Error(message);

                throw new NullReferenceException(message);
            }

            _container.TryResolve(out _inputGenerateService);
            if (_inputGenerateService == null)
            {
                string message = "IoC failed load IInputGenerateService";

                _logger.Error(message);

                throw new NullReferenceException(message);
            }

            _container.TryResolve(out _remoteNavigationService);
            if (_remoteNavigationService == null)
            {
                string message = "IoC failed load IRemoteNavigationService";

                _logger.Error(message);

                throw new NullReferenceException(message);
            }
        }

        private async Task StartNewSession()
        {
            // Example: a 5 minute alive time asks for a 10 minute credential and refreshes after 5
            // minutes, so a link handed out just before a refresh stays usable for a while.
            double tempCredentialTimeout = _tempCredentialTimeout.TotalMilliseconds;

            TimeSpan doubleTimeout = TimeSpan.FromMilliseconds(tempCredentialTimeout * 2);
            // Disarmed while a credential is fetched, so a tick cannot start a second session
            // during the await.
            _credentialRefreshTimer.Change(Timeout.Infinite, Timeout.Infinite);

            // GetTempCredential retries until it succeeds, so this may wait indefinitely.
            _currentCredential = await _authService.GetTempCredential(doubleTimeout);
            await _communicationService.StartSession(_currentCredential);

            _credentialRefreshTimer.Change((int)tempCredentialTimeout, Timeout.Infinite);

            StateChangeEvent?.Invoke(this, ApplicationState.NewSessionStart);

            _logger.Info("A new session is started");
        }

        private async void ReceiveEvent(object sender, ReceiveMessageEvent e)
        {
            ControlCommand cmd;

            try
            {
                cmd = JsonConvert.DeserializeObject<ControlCommand>(e.Message) ?? throw new JsonSerializationException("Empty message");
            }
            catch (Exception)
            {
                _logger.Error($"Failed to deserialize object from received message:\r\n{e.Message}");
                return;
            }

            // Only ControlCommand-type messages drive session control. Everything else goes to the
            // input generator.
            if (cmd.Type == CommandType.ControlCommand)
            {
                try
                {
                    HandleControlCommand(cmd.Code);
                }
                catch (ArgumentOutOfRangeException)
                {
                    // An unknown code is logged there and dropped here, like a malformed message.
                    return;
                }
            }
            else
            {
                await _inputGenerateService.ExecuteControlCommand(cmd);
            }

            ReceivedCommandEvent?.Invoke(this, new ReceiveControlCommandEvent
            {
                Command = cmd
            });

            // reset the temporary credential timer
            int idleTimeout = (int)_touchLessConfig.IdleTimeout.TotalMilliseconds;
            _credentialRefreshTimer.Change(idleTimeout, Timeout.Infinite);
        }

        private void ClientDisconnectEvent(object sender, string clientId)
        {
            // A phone disconnect is treated exactly like an explicit end of session.
            HandleControlCommand(ControlCode.EndSession);
        }

        private async void CommunicationStateChangeEvent(object sender, CommunicationState state)
        {
            switch (state)
            {
                // The timer is stopped so no refresh runs while offline. The flag makes the next
                // Connected start a fresh session.
                case CommunicationState.ConnectionDropped: // lost connection
                    _connectionDropped = true;
                    _credentialRefreshTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    StateChangeEvent?.Invoke(this, ApplicationState.SessionAbort);
                    break;
                case CommunicationState.Connected:
                    // A Connected without a previous drop is ignored, so the first connection does
                    // not start a duplicate session.
                    if (_connectionDropped)
                    {
                        _connectionDropped = false;
                        await StartNewSession();
                    }
                    break;
                case CommunicationState.Connecting:
                    // seems do nothing now.
                    break;
                default:
                    _logger.Warn($"Unknown CommunicationState received:{state}");
                    break;
            }
        }

        private void HandleControlCommand(ControlCode code)
        {
            switch (code)
            {
                // These codes need no action here, but they still raise ReceivedCommandEvent and
                // reset the idle timer.
                case ControlCode.None:
                case ControlCode.EnableQRCode:
                case ControlCode.DisableQRCode:
                    break;
                case ControlCode.StartSession:
                    int idleTimeout = (int)_touchLessConfig.IdleTimeout.TotalMilliseconds;
                    _credentialRefreshTimer.Change(idleTimeout, Timeout.Infinite);
                    _inputGenerateService.SoftReset();
                    break;
                case ControlCode.EndSession:
                    _logger.Info("Entry end session progress");
                    _credentialRefreshTimer.Change(Timeout.Infinite, Timeout.Infinite);

                    // Called directly, so the old session ends and new credentials are fetched at
                    // once instead of waiting for the timer.
                    RefreshTempCredential(null);
                    break;
                default:
                    _logger.Error($"Unknown control code recived, code: {code}");
                    throw new ArgumentOutOfRangeException(nameof(code), code, null);
            }
        }

        private void AssignCommunicationService()
        {
            _container.TryResolve(out IEnumerable<ICommunicationService> communicationServiceList);

            switch (_touchLessConfig.CommunicationType)
            {
                case CommunicationType.SQS:
                    throw new ArgumentException("Touchless does not support SQS anymore");
                case CommunicationType.MQTT:
                    // Null if no MqttService is registered. Initialize then fails when it hooks
                    // events.
                    _communicationService = communicationServiceList?.FirstOrDefault(instance => instance is MqttService);
                    break;
                default:
                    string message = $"Not support CommunicationType:{_touchLessConfig.CommunicationType}";
                    _logger.Error(message);
                    throw new ArgumentOutOfRangeException(message);
            }
        }

        /// <summary>
        /// Timer callback, so it runs on a thread-pool thread. Ends the current session and starts
        /// one with new credentials, and StartNewSession re-arms the timer.
        /// </summary>
        private async void RefreshTempCredential(object state)
        {
            _logger.Info("timer: RefreshTempCredential triggered");

            await _communicationService.EndSession();

            // for get new temporary credential
            await StartNewSession();
        }

        private async Task SubscribeToAndStartChangeDetector()
        {
            _container.TryResolve<IScreenChangeDetector>(out var screenChangeDetector);
            if (screenChangeDetector == null)
            {
                _logger.Warn("Type of 'IScreenChangeDetector' not found cannot start the Detector");

                return;
            }

            screenChangeDetector.ScreenChanged += ScreenChangeDetector_ScreenChanged;
            await screenChangeDetector.Start();
        }

        private async Task UploadCurrentCredentials(string uniqueId)
        {
            string accessKeyId = _touchLessConfig.AccessKeyId;
            string secretAccessKey = _touchLessConfig.SecretAccessKey;
            RegionEndpoint region = RegionEndpoint.GetBySystemName(_touchLessConfig.AwsRegion);

            using AmazonDynamoDBClient dbClient = new AmazonDynamoDBClient(accessKeyId, secretAccessKey, region);

            Dictionary<string, AttributeValue> attributes = new Dictionary<string, AttributeValue>();

            // Put unique id and current time span (for checking if is expired)
            attributes[ShortIdConstant.UniqueId] = new AttributeValue { S = uniqueId };
            // Unix seconds at upload, stored as a number so the reader can judge expiry.
            attributes[ShortIdConstant.Timespan] = new AttributeValue { N = DateTimeOffset.Now.ToUnixTimeSeconds().ToString() };

            // Put current credential
            var credential = _currentCredential as AwsAccessInfo;
            PropertyInfo[] properties = credential.GetType().GetProperties();

            // One string attribute per public property of the credential, next to the id and time
            // attributes.
            foreach (var item in properties)
            {
                string propertyName = item.Name;
                string propertyValue = (item.GetValue(credential, null)).ToString();
                attributes[propertyName] = new AttributeValue { S = propertyValue };
            }

            // Put and warit
            PutItemRequest request = new PutItemRequest
            {
                TableName = ShortIdConstant.TouchLessAuth,
                Item = attributes
            };

            try
            {
                await dbClient.PutItemAsync(request);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "UploadCurrentCredentials failed to upload to DynamoDB");
            }
        }

        private void ScreenChangeDetector_ScreenChanged(object sender, ScreenChangedEventArgs screenChangedEventArgs)
        {
            _logger.Info($"Current screen matches '{screenChangedEventArgs.CurrentScreenName}'");
        }

        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        private static ApplicationService _instance;

        private IConfigService _configService;
        private IAuthService _authService;
        private ICommunicationService _communicationService;
        private IInputGenerateService _inputGenerateService;
        private IRemoteNavigationService _remoteNavigationService;

        private IContainer _container;

        private string _webClientUrl;

        private ITempCredential _currentCredential;
        private TimeSpan _tempCredentialTimeout;
        private Timer _credentialRefreshTimer;

        private TouchLessConfig _touchLessConfig;

        private bool _connectionDropped = false;
    }
}
