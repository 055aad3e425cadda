using System;
using Amazon.DynamoDBv2.DataModel;
using Amazon.SecurityToken.Model;
using Kiosk.Touchless.Share.Enums;
using Kiosk.Touchless.Share.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Kiosk.Touchless.Share.Models
{
    public class AwsAccessInfo : ITempCredential
    {
        public AwsAccessInfo()
        {
        }

        public AwsAccessInfo(Credentials credentials)
        {
            AccessKeyId = credentials.AccessKeyId;
            SecretAccessKey = credentials.SecretAccessKey;
            SessionToken = credentials.SessionToken;
        }

        public string AccessKeyId
        {
            get;
            set;
        }
        public string SecretAccessKey
        {
            get;
            set;
        }
        public string SessionToken
        {
            get;
            set;
        }
        public string Id
        {
            get;
            set;
        }
        [JsonConverter(typeof(StringEnumConverter))]
        public CommunicationType Type
        {
            get;
            set;
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public ClientType ClientType
        {
            get;
            set;
        }
        public string TopicPath
        {
            get;
            set;
        }
    }
}
