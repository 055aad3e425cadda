using System;

namespace Kiosk.Touchless.Share.Models
{
    public class ReceiveMessageEvent : EventArgs
    {
       public string Message { get; set; }
    }
}
