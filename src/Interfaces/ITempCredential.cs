namespace Kiosk.Touchless.Share.Interfaces
{
    /// <summary>
    /// A temporary credential handed to the phone. Callers cast it to the concrete type they
    /// support, such as AwsAccessInfo.
    /// </summary>
    public interface ITempCredential
    {
    }
}
