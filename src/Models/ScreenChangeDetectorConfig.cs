/*
 * Screen change detection settings: an enable flag, a check interval and the named reference
 * screens to match.
 */
using System.Collections.Generic;

namespace Kiosk.Touchless.Share.Models;

public class ScreenChangeDetectorConfig
{
    public bool Enable { get; set; }
    public int MillisecondCheckInterval { get; set; }
    public List<ScreenInfo> DefinedScreenInfos { get; set; }
}
