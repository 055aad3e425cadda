/*
 * Positions used for both the horizontal and the vertical window alignment settings.
 */
namespace Kiosk.Touchless.Share.Enums;

public enum WindowLocation
{
    Left,
    Center,
    Right,
    Top,
    Bottom
}
