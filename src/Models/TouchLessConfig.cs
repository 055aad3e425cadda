/*
 * Application settings: AWS region, credentials and resource ARNs for the SQS or MQTT transport,
 * timeouts, QR code and title appearance, window alignment, screen detection and client options.
 */
using System;
using Kiosk.Touchless.Share.Enums;

namespace Kiosk.Touchless.Share.Models;

public class TouchLessConfig
{
    /// <summary>
    /// No StringEnumConverter is applied here, unlike in the screen models, so with Newtonsoft.Json
    /// defaults these enums are written as numbers, for example MQTT as 1.
    /// </summary>
    public CommunicationType CommunicationType { get; set; }
    public string AwsRegion { get; set; }
    public string AccessKeyId { get; set; }
    public string SecretAccessKey { get; set; }
    public string MqttArn { get; set; }
    public string SqsArn { get; set; }
    public string MqttBrokerAddress { get; set; }
    public TimeSpan TemporaryKeyAliveTime { get; set; }
    public TimeSpan IdleTimeout { get; set; }
    public string TitleText { get; set; }
    public int TitleTextFontSize { get; set; }
    public float MouseMovingSpeed { get; set; }
    public string QrCodeImage { get; set; }
    public int QrCodeImageSize { get; set; }
    public WindowLocation HorizontalAlignment { get; set; }
    public WindowLocation VerticalAlignment { get; set; }
    public ScreenChangeDetectorConfig ScreenChangeDetector { get; set; }
    public string WebClientUrl { get; set; }
    public ClientType ClientType { get; set; }
    public bool EnableLongCredentials { get; set; }
    public TimeSpan HideQrCodeTimeout { get; set; }
    /// <summary>
    /// Keeps this initializer value whenever a deserializer leaves the property unset.
    /// </summary>
    public string InternetTimeUrl { get; set; } = "https://www.google.com";
}
