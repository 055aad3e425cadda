/*
 * Names a screen and gives a file path, matching the two arguments of AddImageDataSet.
 */
namespace Kiosk.Touchless.Share.Models;

public class ScreenInfo
{
    public string Name { get; set; }
    public string FilePath { get; set; }
}
