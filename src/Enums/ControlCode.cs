/*
 * Control codes for QR code display and session start or end; None is zero.
 */
namespace Kiosk.Touchless.Share.Enums;

public enum ControlCode
{
    None,
    EnableQRCode,
    DisableQRCode,
    StartSession,
    EndSession
}
