namespace Kiosk.Touchless.Share.Models
{
    public class Location
    {
        public float X { get; set; } = -1f;
        public float Y { get; set; } = -1f;
    }
}
