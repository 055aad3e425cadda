/*
 * Kinds of UI control a screen config can hold; Button is zero.
 */
namespace Kiosk.Touchless.Share.Enums;

public enum UiControlType
{
    Button,
    Label,
    InputBox,
    Spinner
}
