/*
 * JSON-bound screen layout: title, kind, background, the list of controls, an idle timeout and
 * style.
 */
using System.Collections.Generic;
using Kiosk.Touchless.Share.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Kiosk.Touchless.Share.Models.ScreenModels;

public class TouchLessScreenConfig
{
    public string Name { get; set; }
    public string Title { get; set; }

    /// <summary>
    /// Serialized by name, for example "Wait", instead of the number 1.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public TouchLessScreenType Type { get; set; }

    public string BackgroundImage { get; set; }
    public List<BaseUiControlConfig> Controls { get; set; }
    public int IdleTimeout { get; set; }
    public string Style { get; set; }
}
