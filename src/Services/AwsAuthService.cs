using Kiosk.Touchless.Share.Constants;
using Kiosk.Touchless.Share.Enums;
using Kiosk.Touchless.Share.Interfaces;
using Kiosk.Touchless.Share.Models;
using Kiosk.Touchless.Share.Provider;

using Amazon;
using Amazon.SecurityToken;
using Amazon.SecurityToken.Model;

using Autofac;

using Newtonsoft.Json;

using NLog;

using System;
using System.Threading.Tasks;

namespace Kiosk.Touchless.Share.Services
{
    internal class AwsPolicy
    {
        /// <summary>
        /// Fixed policy language version. The object initializer below sets the same value.
        /// </summary>
        public string Version { get; set; } = "2012-10-17";
        public AwsStatement[] Statement { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    internal class AwsStatement
    {
        public string Sid { get; set; }
        public string Effect { get; set; }
        public string[] Action { get; set; }
        public string[] Resource { get; set; }
    }

    public class AwsAuthService : IAuthService
    {
        public AwsAuthService() { }

        public async Task Initialize()
        {
            IConfigService configService;

            IoCProvider.Instance.TryResolve(out configService);

            if (configService == null)
            {
                _logger.Error("AwsAuthService Cannot load IConfigService");

                return;
            }

            _touchLessConfig = await configService.GetTouchLessConfigAsync();
        }

        public async Task<ITempCredential> GetTempCredential(TimeSpan timeout)
        {
            ITempCredential info = null;

            string accessKeyId = _touchLessConfig.AccessKeyId;
            string secretAccessKey = _touchLessConfig.SecretAccessKey;
            RegionEndpoint region = RegionEndpoint.GetBySystemName(_touchLessConfig.AwsRegion);
            string mqttArn = _touchLessConfig.MqttArn;
            CommunicationType communicationType = _touchLessConfig.CommunicationType;

            using AmazonSecurityTokenServiceClient client = new AmazonSecurityTokenServiceClient(accessKeyId, secretAccessKey, region);

            // A GUID's first two groups give 8 + 4 = 12 hex characters. These are used as the
            // federation user name and as part of the client id.
            string[] guid = Guid.NewGuid().ToString().Split('-');
            string id = guid[0] + guid[1];

            // Client id is the prefix, the access key id and the random part. The policy lets only
            // this id connect.
            string connectionId = $"{PrefixConstant.WebClientConnectionIdPrefix}{_touchLessConfig.AccessKeyId}{id}";
            // Topic root shared by all sessions of this access key. Each client may only publish
            // to its own "<id>/request" topic, and subscribe to it and to "<id>/response".
            string topicPath = $"touchless/{_touchLessConfig.AccessKeyId}/";

            AwsPolicy policy = new AwsPolicy
            {
                Version = "2012-10-17",
                Statement = new AwsStatement[]
                {
                    new AwsStatement
                    {
                        Sid = "MqttConnect",
                        Effect = "Allow",
                        Action = new string[] { "iot:Connect" },
                        Resource = new string[] { $"{mqttArn}:client/{connectionId}" },
                    },
                    new AwsStatement
                    {
                        Sid = "MqttPub",
                        Effect = "Allow",
                        Action = new string[] { "iot:Publish", "iot:Receive" },
                        Resource = new string[] { $"{mqttArn}:topic/{topicPath}{connectionId}/request" },
                    },
                    new AwsStatement
                    {
                        Sid = "MqttSub",
                        Effect = "Allow",
                        Action = new string[] { "iot:Subscribe", "iot:Receive" },
                        Resource = new string[]
                        {
                            $"{mqttArn}:topicfilter/{topicPath}{connectionId}/request",
                            $"{mqttArn}:topicfilter/{topicPath}{connectionId}/response",
                            $"{mqttArn}:topic/{topicPath}{connectionId}/response"
                        },
                    }
                }
            };
            
            // Wait new credential arrive
            do
            {
                try
                {
                    _logger.Info($"Send GetFederationTokenRequest:DurationSeconds:{timeout.TotalSeconds}, Name={id}, Policy={policy}");
                    GetFederationTokenResponse response = await client.GetFederationTokenAsync(new GetFederationTokenRequest
                    {
                        DurationSeconds = (int)timeout.TotalSeconds,
                        Name = id,
                        Policy = policy.ToString()
                    });

                    _logger.Info("Get authentication response successfully");

                    info = new AwsAccessInfo(response.Credentials)
                    {
                        Id = connectionId,
                        Type = communicationType,
                        ClientType = _touchLessConfig.ClientType,
                        TopicPath = topicPath
                    };

                    _logger.Info($"Got access information: ID={ connectionId }, Type={ communicationType }, ClientType={ _touchLessConfig.ClientType }");
                }
                catch (Exception ex)
                {
                    info = null;
                    _logger.Error(ex, "GetTempCredential excepotion");
                }

                if (info == null)
                {
                    _logger.Error($"Failed get TempCredential, wait {_retryDelay} to retry");

                    await Task.Delay(_retryDelay);
                }
                else
                {
                    // _retryDelay is never increased, so this reset keeps the 1 second delay.
                    _retryDelay = DefaultRetryDelay;
                }

            } while (info == null);

            return info;
        }

        private TouchLessConfig _touchLessConfig;
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        private int _retryDelay = DefaultRetryDelay;
        /// <summary>
        /// Delay in milliseconds for Task.Delay.
        /// </summary>
        private const int DefaultRetryDelay = 1000; // 1 second
    }
}
