using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace FastConnectAPISupport
{    
    public sealed class FastConnectSupport
    {
        private bool _isBusyEventCreated = false;
        private EventWaitHandle _fastConnectBusyEvent;
        private static EventWaitHandle _fastConnectNoReconnectEvent;

        #region singleton
        private static volatile FastConnectSupport _instance;
        private static readonly object syncRoot = new Object();

        public static FastConnectSupport Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        // The second null check stops two threads that both passed the first check
                        // from each creating an instance.
                        if (_instance == null)
                            _instance = new FastConnectSupport();
                    }
                }                

                return _instance;
            }
        }
        #endregion

        List<Guid> _startedJobs = new List<Guid>();

        private FastConnectSupport()
        {
        }

        /// <summary>
        /// A session count of zero reports no reconnect; any other value, including a negative one,
        /// reports a reconnect in progress.
        /// </summary>
        public static void InitialiseFCIsReconnectInProgressSessionSupport(int sessionCount)
        {
            var wasFCEventEmitSuccessful = false;

            try
            {
                // Communicate the result of the session count to the API users of What's New.
                if (sessionCount == 0)
                    wasFCEventEmitSuccessful = EmitIsNoReconnectInProgressEvent();
                else
                    wasFCEventEmitSuccessful = EmitIsReconnectInProgressEvent();
            }
            catch (Exception ex)
            {
                Dazzle.DB.Tracer.DServices.Error("There was a problem while trying to initialise IsReconectInProgress Fast Connect SDK support: " + ex.Message);
            }

            // This also runs after an exception, since the flag is still false then, so a failure
            // is logged twice.
            if (!wasFCEventEmitSuccessful)
                Dazzle.DB.Tracer.DServices.Error("Unable to emit Fast Connect IsReconnectInProgress event."); 
        }

        private static bool EmitIsReconnectInProgressEvent()
        {
            bool success = false;
            // Local\ puts the event in this session's namespace, so each remote desktop session
            // signals only its own listeners.
            Instance._fastConnectBusyEvent = new EventWaitHandle(
                                        initialState: false,
                                        mode: EventResetMode.ManualReset,
                                        name: @"Local\CTX_SSON_RECONNECTION",
                                        createdNew: out success);
            // Manual reset keeps the event signalled for every waiter until something resets
            // it; the singleton keeps its handle open, so the event lasts as long as this process.
            // The result is whether Set worked, whether or not another handle created the event.
            success = Instance._fastConnectBusyEvent.Set();
            return success;
        }

        private static bool EmitIsNoReconnectInProgressEvent()
        {
            bool success = false;

            // Use a separate event from CTX_SSON_RECONNECTION to tell Fast Connect API that we've started with no reconnect 
            // but not use the singleton implementation so we can safetly close it when whatsnew starts.
            // Until then its handle stays open, so the event outlives this call.
            _fastConnectNoReconnectEvent = new EventWaitHandle(
                                        initialState: false,
                                        mode: EventResetMode.ManualReset,
                                        name: @"Local\CTX_SSON_NORECONNECTION", 
                                        createdNew: out success);
            success = _fastConnectNoReconnectEvent.Set();
            return success;
        }
    }
}
