/*
 * Messaging contract: start a session from temporary credentials, publish reference-type messages
 * with a success flag, then end the session.
 */
using System;
using System.Threading.Tasks;
using Kiosk.Touchless.Share.Enums;
using Kiosk.Touchless.Share.Models;

namespace Kiosk.Touchless.Share.Interfaces
{
    public interface ICommunicationService : IService
    {
        /// <summary>
        /// These are plain delegate properties, not events, so assigning one replaces any handler
        /// set before.
        /// </summary>
        EventHandler<ReceiveMessageEvent> ReceiveEvent { get; set; }
        EventHandler<CommunicationState> CommunicationStateChangeEvent { get; set; }
        EventHandler<string> ClientDisconnectEvent { get; set; }

        Task StartSession(ITempCredential credential);
        Task EndSession();
        Task<bool> PublishMessage<TMessage>(TMessage request) where TMessage : class;
    }
}
