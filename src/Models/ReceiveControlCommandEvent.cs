using System;

namespace Kiosk.Touchless.Share.Models
{
    public class ReceiveControlCommandEvent : EventArgs
    {
        public ControlCommand Command { get; set; }
    }
}
