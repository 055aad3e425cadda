namespace Kiosk.Touchless.Share.Models
{
    public class MouseMovement
    {
        public Location StartPoint { get; set; }
        public Location EndPoint { get; set; }
    }

}
