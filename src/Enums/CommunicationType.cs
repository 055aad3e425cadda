/*
 * Messaging transports to choose from: SQS, the zero default, or MQTT.
 */
namespace Kiosk.Touchless.Share.Enums;

public enum CommunicationType
{
    SQS,
    MQTT
}
