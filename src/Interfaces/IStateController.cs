/*
 * State controller contract: one method to enter and one to test each of the four RunningState
 * values, plus a change event.
 */
using System;
using Kiosk.Touchless.Share.Models;

namespace Kiosk.Touchless.Share.Interfaces;

public interface IStateController
{
    event EventHandler<RunningStateChangedEventArgs> StateChanged;
    void Start();
    void Run();
    void Stop();
    void Sleep();
    bool IsSleeping();
    bool IsStarting();
    bool IsRunning();
    bool IsStopping();
}
