/*
 * Event data carrying the previous and current screen names when the screen changes.
 */
using System;

namespace Kiosk.Touchless.Share.Models;

public class ScreenChangedEventArgs : EventArgs
{
    public string LastScreenName { get; set; }
    public string CurrentScreenName { get; set; }
}
