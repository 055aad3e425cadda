using System;
using System.Globalization;
using System.Net;
using System.Net.Cache;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Kiosk.Touchless.Share.AwsIOTMqttOverWebsockets.Model;
using Kiosk.Touchless.Share.Constants;
using Kiosk.Touchless.Share.Interfaces;
using Kiosk.Touchless.Share.Models;
using Newtonsoft.Json;
using MQTTnet;
using MQTTnet.Protocol;
using NLog;

namespace Kiosk.Touchless.Share.Services
{
    public class MqttService : ICommunicationService, IService
    {
        public EventHandler<ReceiveMessageEvent> ReceiveEvent { get; set; }
        public EventHandler<string> ClientDisconnectEvent { get; set; }
        public EventHandler<Enums.CommunicationState> CommunicationStateChangeEvent { get; set; }

        private readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();
        private SessionInfo _currentSessionInfo;
        private IMqttClient _mqttClient;
        private AwsAccessInfo _currentAccessInfo;
        private string _currentRequestTopic;
        private string _currentResponseTopic;
        private string _disconnectEventTopic;
        private CancellationTokenSource _tokenSource = new CancellationTokenSource();
        private const int DefaultRetryDelay = 15000;
        private int _retryDelay = DefaultRetryDelay;
        private readonly string _disconnectTopicPrefix = "$aws/events/presence/disconnected/";
        private TouchLessConfig _touchLessConfig;
        private readonly ISubject<bool> _connectingSubject = new BehaviorSubject<bool>(false);

        public MqttService()
        {
        }


        public async Task Initialize()
        {
            _logger.Info("Initialize()");
            Provider.IoCProvider.Instance.TryResolve(out IConfigService configService);
            if (configService == null)
            {
                _logger.Error("MqttService Cannot load IConfigService");
                return;
            }

            _touchLessConfig = await configService.GetTouchLessConfigAsync();
            await ConnectToMqttOverWebSocket();
        }

        public async Task StartSession(ITempCredential credential)
        {
            try
            {
                await _connectingSubject.Timeout(TimeSpan.FromMilliseconds(_retryDelay + 1000))
                    .SkipWhile(o => o == false).Take(1);
            }
            catch (Exception ex)
            {
                _logger.Error($"Cannot start a new session because mqtt is disconnected. {ex}");
                return;
            }


            _currentAccessInfo = credential as AwsAccessInfo;
            if (_currentAccessInfo == null)
            {
                var errMsg = "MqttService not support credential type:" + credential.GetType().FullName;
                _logger.Error(errMsg);
                throw new ArgumentException(errMsg);
            }

            _logger.Info("StartSession with id:" + _currentAccessInfo.Id);

            _tokenSource = new CancellationTokenSource();
            _currentRequestTopic = $"{_currentAccessInfo.TopicPath}{_currentAccessInfo.Id}/request";
            _currentResponseTopic = $"{_currentAccessInfo.TopicPath}{_currentAccessInfo.Id}/response";
            _disconnectEventTopic = _disconnectTopicPrefix + _currentAccessInfo.Id;
            try
            {
                await _mqttClient.SubscribeAsync(_currentRequestTopic);
                _logger.Info("Subscribe topic:" + _currentRequestTopic);
                await _mqttClient.SubscribeAsync(_disconnectEventTopic);
                _logger.Info("Subscribe topic:" + _disconnectEventTopic);
            }
            catch (Exception e)
            {
                _logger.Error(e, "StartSession exception");
            }
        }

        public async Task EndSession()
        {
            try
            {
                _logger.Info("Endsession called");
                await _mqttClient.UnsubscribeAsync(_currentRequestTopic);
                _logger.Info("UnsubscribeAsync topic:" + _currentRequestTopic);
                await _mqttClient.UnsubscribeAsync(_disconnectEventTopic);
                _logger.Info("UnsubscribeAsync topic:" + _disconnectEventTopic);

                _currentAccessInfo = null;
                _tokenSource?.Cancel(false);
                _tokenSource?.Dispose();
                _tokenSource = null;
            }
            catch (Exception e)
            {
                _logger.Error(e, "EndSession exception");
            }
        }

        public async Task<bool> PublishMessage<TMessage>(TMessage request) where TMessage : class
        {
            try
            {
                var messageToPublish = new MqttApplicationMessageBuilder()
                    .WithTopic(_currentResponseTopic)
                    .WithPayload(GetUtf8Bytes(request))
                    .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
                    .Build();

                await _mqttClient.PublishAsync(messageToPublish,_tokenSource.Token);
                return true;
            }
            catch (Exception e)
            {
                _logger.Error($"Publish data failed, {e}");
                return false;
            }
        }

        private async Task ConnectToMqttOverWebSocket()
        {
            CommunicationStateChangeEvent?.Invoke(this, Enums.CommunicationState.Connecting);
            var brokerAddress = _touchLessConfig.MqttBrokerAddress;
            var region = _touchLessConfig.AwsRegion;
            var accessKeyId = _touchLessConfig.AccessKeyId;
            var secretAccessKey = _touchLessConfig.SecretAccessKey;
            var conn = new AwsMqttConnection
            {
                Region = region,
                AccessKey = accessKeyId,
                SecretKey = secretAccessKey,
                Host = brokerAddress
            };

            SystemTimeCheck();
            var signedUrl = conn.SignRequestUrl();


            var factory = new MqttClientFactory();
            var guid = Guid.NewGuid().ToString().Split('-');
            var id = accessKeyId + guid[0] + guid[1];
            var connectionId = PrefixConstant.InputInjectorConnectionIdPrefix + id;

            _mqttClient?.Dispose();
            _mqttClient = factory.CreateMqttClient();

            var options = new MqttClientOptionsBuilder()
                .WithClientId(connectionId)
                .WithTimeout(TimeSpan.FromSeconds(15))
                .WithKeepAlivePeriod(TimeSpan.FromSeconds(15))
                .WithWebSocketServer(o => o.WithUri(signedUrl))
                .Build();

            _mqttClient.ConnectedAsync += MqttClientOnConnectionEvent;
            _mqttClient.DisconnectedAsync += e =>
            {
                MqttClientDisConnectionEvent(e);
                return Task.CompletedTask;
            };
            _mqttClient.ApplicationMessageReceivedAsync += e =>
            {
                MqttMessageReceiveEvent(e);
                return Task.CompletedTask;
            };

            try
            {
                _logger.Info("Start connect to mqtt broker");
                var result = await _mqttClient.ConnectAsync(options, _tokenSource?.Token ?? CancellationToken.None);
                _logger.Info("End connect to mqtt broker");
                
                if (result.ResultCode != MqttClientConnectResultCode.Success)
                {
                    var message = "Failed connect to MQTT broker";
                    _logger.Error(message);
                    throw new Exception(message);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "MqttClient connect exception");
            }
        }

        private void SystemTimeCheck()
        {
            var systemDatetime = DateTime.UtcNow;
            try
            {
                var realUtcTime = GetDateTimeFromInternet();
                _logger.Info($"Current system time:{systemDatetime}, Internet time:{realUtcTime}");
            }
            catch (Exception ex)
            {
                _logger.Warn($"Current system time:{systemDatetime}, Internet time unavailable: {ex.Message}");
            }
        }

        public DateTime GetDateTimeFromInternet()
        {
            var dateTime = DateTime.MinValue;
            var request = (HttpWebRequest)WebRequest.Create(_touchLessConfig.InternetTimeUrl);

            request.Method = "GET";
            request.Accept = "text/html, application/xhtml+xml, */*";
            request.UserAgent = "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.1; Trident/6.0)";
            request.ContentType = "application/x-www-form-urlencoded";
            request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
            using var response = (HttpWebResponse)request.GetResponse();
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var dateHeader = response.Headers["date"];
                dateTime = DateTime.ParseExact(dateHeader, "ddd, dd MMM yyyy HH:mm:ss 'GMT'", CultureInfo.InvariantCulture.DateTimeFormat);
            }

            return dateTime;
        }

        private Task MqttClientOnConnectionEvent(MqttClientConnectedEventArgs e)
        {
            _logger.Debug("Mqtt connected");
            _connectingSubject.OnNext(true);
            CommunicationStateChangeEvent?.Invoke(this, Enums.CommunicationState.Connected);
            return Task.CompletedTask;
        }

        private async void MqttClientDisConnectionEvent(MqttClientDisconnectedEventArgs e)
        {
            _logger.Warn($"Mqtt disconnected, wait {_retryDelay} to retry");
            CommunicationStateChangeEvent?.Invoke(this, Enums.CommunicationState.ConnectionDropped);
            _connectingSubject.OnNext(false);
            await Task.Delay(_retryDelay);
            try
            {
                _logger.Info("Try to reconnect");
                await ConnectToMqttOverWebSocket();
                if (_mqttClient.IsConnected)
                    _retryDelay = DefaultRetryDelay;
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to reconnect:" + ex.ToString());
            }
        }

        private void MqttMessageReceiveEvent(MqttApplicationMessageReceivedEventArgs e)
        {
            if (e.ApplicationMessage.Topic.Equals(_disconnectEventTopic))
            {
                ClientDisconnectEvent?.Invoke(this, _currentAccessInfo.Id);
                return;
            }
            var eventArgs = new ReceiveMessageEvent()
            {
                Message = Encoding.UTF8.GetString(e.ApplicationMessage.Payload)
            };

            ReceiveEvent?.Invoke(this, eventArgs);
        }

        private static byte[] GetUtf8Bytes(object o)
        {
            var str = JsonConvert.SerializeObject(o, Formatting.None);
            return Encoding.UTF8.GetBytes(str);
        }
    }
}
