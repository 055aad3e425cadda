using System;
using Kiosk.Touchless.Share.Enums;

namespace Kiosk.Touchless.Share.Models
{
    public class ControlCommand
    {
        public CommandType Type { get; set; }
        public Location ClickPoint { get; set; }
        public MouseMovement MouseMovement { get; set; }
        public string InputText { get; set; }

        public ControlCode Code { get; set; }

        public ControlKeyInType KeyInCode { get; set; }
    }
}
