/*
 * Non-text keys that can be sent; None is the zero default.
 */
namespace Kiosk.Touchless.Share.Enums;

public enum ControlKeyInType
{
    None,
    Backspace,
    Delete,
    Enter
}
