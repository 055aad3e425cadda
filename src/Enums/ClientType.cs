/*
 * Kinds of client: RemoteControl, the zero default, or Hybrid.
 */
namespace Kiosk.Touchless.Share.Enums
{
    public enum ClientType
    {
        RemoteControl,
        Hybrid
    }
}
