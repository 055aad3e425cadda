using Kiosk.Touchless.Share.Enums;
using Kiosk.Touchless.Share.Interfaces;
using Kiosk.Touchless.Share.Models;

using NLog;

using System;
using System.Diagnostics.CodeAnalysis;

namespace Kiosk.Touchless.Share
{
    /// <summary>
    /// Four-step cycle Sleeping -&gt; Starting -&gt; Running -&gt; Stopping -&gt; Sleeping. Each
    /// transition method only succeeds from the one state before it, and otherwise throws without
    /// changing state.
    /// </summary>
    public class StateController : IStateController
    {
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Start() is the only valid first call, because the cycle begins in Sleeping.
        /// </summary>
        private RunningState _currentState = RunningState.Sleeping; // initial the state with Sleeping

        public event EventHandler<RunningStateChangedEventArgs> StateChanged;

        public void Start()
        {
            // Calling Start() twice throws on the second call, since the state is then Starting.
            if (IsSleeping())
            {
                _logger.Info("Starting now");
                _currentState = RunningState.Starting;

                // Handlers run synchronously on the caller's thread after the field is updated, so
                // a handler reading Is*() sees the new state.
                OnStateChanged(_currentState);
            }
            else
            {
                _logger.Info("Cannot start");
                throw new Exception("Only can start when it's in sleeping");
            }
        }

        public void Run()
        {
            if (IsStarting())
            {
                _logger.Info("Running now");
                _currentState = RunningState.Running;

                OnStateChanged(_currentState);
            }
            else
            {
                _logger.Info("Cannot run");
                throw new Exception("Only can run when it's in starting");
            }
        }

        public void Stop()
        {
            if (IsRunning())
            {
                _logger.Info("Stopping");
                _currentState = RunningState.Stopping;

                OnStateChanged(_currentState);
            }
            else
            {
                _logger.Info("Cannot stop");
                throw new Exception("Only can stop when it's in running");
            }
        }

        /// <summary>
        /// Completes the cycle, so Start() is accepted again afterwards.
        /// </summary>
        public void Sleep()
        {
            if (IsStopping())
            {
                _logger.Info("Sleeping");
                _currentState = RunningState.Sleeping;

                OnStateChanged(_currentState);
            }
            else
            {
                _logger.Info("Cannot sleep");
                throw new Exception("Only can sleep when it's in stopping");
            }
        }

        public bool IsSleeping() => IsCurrentStateMatch(RunningState.Sleeping);

        public bool IsStarting() => IsCurrentStateMatch(RunningState.Starting);

        public bool IsRunning() => IsCurrentStateMatch(RunningState.Running);

        public bool IsStopping() => IsCurrentStateMatch(RunningState.Stopping);

        private bool IsCurrentStateMatch(RunningState state) => _currentState == state;

        private void OnStateChanged(RunningState runningState)
        {
            RunningStateChangedEventArgs stateChangeEventArgs = new RunningStateChangedEventArgs()
            {
                CurrentState = runningState,
            };

            OnStateChanged(stateChangeEventArgs);
        }

        private void OnStateChanged(RunningStateChangedEventArgs runningStateChangedEventArgs)
        {
            _logger.Info($"StateChanged triggered");

            // With no subscribers the transition still happens, and only the log line shows it.
            StateChanged?.Invoke(this, runningStateChangedEventArgs);
        }
    }
}
