/*
 * JSON-bound description of one UI control on a screen: its name, kind, state, style, placement
 * and display content.
 */
using System.Collections.Generic;
using Kiosk.Touchless.Share.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Kiosk.Touchless.Share.Models.ScreenModels;

public class BaseUiControlConfig
{
    public string Name { get; set; }

    /// <summary>
    /// StringEnumConverter makes Type read and write as the enum name, such as "InputBox", rather
    /// than a number.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public UiControlType Type { get; set; }

    public bool Enabled { get; set; }

    public string Style { get; set; }

    public List<int> GridPos { get; set; }
    public List<double> Coordinate { get; set; }
    public string Text { get; set; }
    public string PlaceholderText { get; set; }
    public string ImageContent { get; set; }
}
