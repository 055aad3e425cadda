using System;

namespace Kiosk.Touchless.Share.Models
{
    public class RunningStateChangedEventArgs : EventArgs
    {
        public Enums.RunningState CurrentState { get; set; }
    }
}
