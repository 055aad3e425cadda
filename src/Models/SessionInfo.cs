/*
 * Pairs a session's communication state with a link string.
 */
using Kiosk.Touchless.Share.Enums;

namespace Kiosk.Touchless.Share.Models;

public class SessionInfo
{
    public CommunicationState State { get; set; }
    public string Link { get; set; }
}
