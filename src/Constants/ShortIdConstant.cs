/*
 * Shared string keys; each field's value equals its own name, except ShortId, whose value starts
 * lowercase.
 */
namespace Kiosk.Touchless.Share.Constants
{
    public class ShortIdConstant
    {
        public ShortIdConstant() { }

        public static string ShortId = "shortId";
        public static string TouchLessAuth = "TouchLessAuth";
        public static string UniqueId = "UniqueId";
        public static string Timespan = "Timespan";
    }
}
