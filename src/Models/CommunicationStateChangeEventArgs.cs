using System;

namespace Kiosk.Touchless.Share.Models
{
    public class CommunicationStateChangeEventArgs : EventArgs
    {
        public SessionInfo SessionInfo { get; set; } = new SessionInfo() { State = Enums.CommunicationState.Unknown, Link = string.Empty };
    }
}
