/*
 * Kinds of input command, from mouse moves and clicks to key entry.
 */
namespace Kiosk.Touchless.Share.Enums;

public enum CommandType
{
    MouseMove,
    Click,
    TextKeyIn,
    ControlKeyIn,
    ControlCommand,
    ClearAllText,
    LocationClick
}
