/*
 * Contract for capturing the main screen as a byte array.
 */
namespace Kiosk.Touchless.Share.Interfaces
{
    public interface IScreenMonitor
    {
        byte[] CaptureMainScreen();
    }

}
