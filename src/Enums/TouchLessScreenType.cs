/*
 * Screen kinds: FormView, the zero default, or a Wait screen.
 */
namespace Kiosk.Touchless.Share.Enums;

public enum TouchLessScreenType
{
    FormView,
    Wait
}
