/*
 * Lifecycle stages of a running component; Sleeping is the zero default.
 */
namespace Kiosk.Touchless.Share.Enums;

public enum RunningState
{
    Sleeping,
    Starting,
    Running,
    Stopping
}
