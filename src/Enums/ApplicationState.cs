/*
 * Lifecycle states of a session, with Unknown as the zero default.
 */
namespace Kiosk.Touchless.Share.Enums;

public enum ApplicationState
{
    Unknown,
    NewSessionStart,
    SessionTimeout,
    SessionAbort,
    SessionEnd
}
