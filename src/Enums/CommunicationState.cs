/*
 * Connection states, with Unknown as the zero default value.
 */
namespace Kiosk.Touchless.Share.Enums;

public enum CommunicationState
{
    Unknown,
    Connecting,
    Connected,
    ConnectionDropped
}
