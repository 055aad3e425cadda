using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Kiosk.Touchless.Share.AwsIOTMqttOverWebsockets.Model
{
    /// <summary>
    /// Connection data for AWS IoT Core MQTT over WebSocket. The WebSocket URL is signed with
    /// AWS Signature Version 4 in the query string, for the service "iotdevicegateway".
    /// </summary>
    public class AwsMqttConnection
    {
        private const string Algorithm = "AWS4-HMAC-SHA256";
        private const string Service = "iotdevicegateway";
        private const string CanonicalUri = "/mqtt";

        public string Region { get; set; }
        public string AccessKey { get; set; }
        public string SecretKey { get; set; }
        public string Host { get; set; }

        public string SignRequestUrl()
        {
            // One UtcNow read feeds both X-Amz-Date and the scope date, so the two always name the
            // same UTC day, even at midnight.
            var now = DateTime.UtcNow;
            var amzDate = now.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
            var dateStamp = now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            var credentialScope = $"{dateStamp}/{Region}/{Service}/aws4_request";

            // SigV4 signs the canonical query string with its parameters sorted by name, and these
            // are already in that order. A new parameter must keep the order and be added here,
            // ahead of X-Amz-Signature, which is never signed.
            var query = $"X-Amz-Algorithm={Algorithm}" +
                        $"&X-Amz-Credential={Uri.EscapeDataString(AccessKey + "/" + credentialScope)}" +
                        $"&X-Amz-Date={amzDate}" +
                        "&X-Amz-SignedHeaders=host";
            // The last line is the SHA-256 of an empty payload. The canonical headers block ends
            // in its own newline, which gives the blank line before the signed-header list "host".
            var canonicalRequest = $"GET\n{CanonicalUri}\n{query}\nhost:{Host}\n\nhost\n{Hex(SHA256.HashData(Array.Empty<byte>()))}";
            var stringToSign = $"{Algorithm}\n{amzDate}\n{credentialScope}\n{Hex(SHA256.HashData(Encoding.UTF8.GetBytes(canonicalRequest)))}";

            // The signing key is HMAC-chained over date, region, service and "aws4_request", in
            // that order.
            var key = Encoding.UTF8.GetBytes("AWS4" + SecretKey);
            foreach (var part in new[] { dateStamp, Region, Service, "aws4_request" })
            {
                key = HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(part));
            }
            var signature = Hex(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(stringToSign)));

            return $"wss://{Host}{CanonicalUri}?{query}&X-Amz-Signature={signature}";
        }

        private static string Hex(byte[] bytes) => Convert.ToHexString(bytes).ToLowerInvariant();
    }
}
