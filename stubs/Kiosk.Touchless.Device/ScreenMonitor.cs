// Stand-in for the kiosk's screen capture: the main screen is the image file that the
// environment variable KIOSK_SCREEN names.
using System;
using System.IO;
using Kiosk.Touchless.Share.Interfaces;

namespace Kiosk.Touchless.Device
{
    public class ScreenMonitor : IScreenMonitor
    {
        public byte[] CaptureMainScreen()
        {
            var path = Environment.GetEnvironmentVariable("KIOSK_SCREEN");
            return string.IsNullOrEmpty(path) ? Array.Empty<byte>() : File.ReadAllBytes(path);
        }
    }
}
