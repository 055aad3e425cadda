/*
 * Service contract that returns temporary credentials, given a TimeSpan timeout argument.
 */
using System;
using System.Threading.Tasks;

namespace Kiosk.Touchless.Share.Interfaces
{
    public interface IAuthService : IService
    {
        Task<ITempCredential> GetTempCredential(TimeSpan timeout);
    }
}
