/*
 * Asks the system for every process registered as a clipboard monitor and passes the ids to
 * subscribers. Go, inherited from StaHelper, runs Work on a background STA thread, and Work calls
 * MessageListener.GetAllClipboardMonitors there. It then queues the ClipboardMonitorsRetrieved
 * event onto the custom thread pool, so handlers run on a pool thread rather than the STA thread.
 * Exceptions at each stage are logged when a logger exists and are not rethrown.
 */
using System;
using System.Runtime.InteropServices;
using Logging;
using SystemHookListener;
using Threading;

namespace ClipboardBase
{
    public class ClipboardMonitorsRetriever : StaHelper
    {
        #region Events

        public event EventHandler<ClipboardMonitorsRetriedEventArgs> ClipboardMonitorsRetrieved;
        #endregion

        #region Constructors

        /// <summary>
        /// The logger may be null; every log call checks for it first.
        /// </summary>
        public ClipboardMonitorsRetriever(Logger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// An exception thrown by a handler is logged and not rethrown into the pool thread.
        /// </summary>
        private void InvokeClipboardMonitorsRetrieved(ClipboardMonitorsRetriedEventArgs e)
        {
            try
            {
                if (ClipboardMonitorsRetrieved != null)
                {
                    ClipboardMonitorsRetrieved(this, e);
                }
            }
            catch (Exception ex)
            {
                if (this._logger != null)
                {
                    _logger.Log(ex);
                }
            }
        }
        #endregion

        #region Overrides of StaHelper

        protected override void Work()
        {
            try
            {
                if (_logger != null) 
                {
                    _logger.Log("Before GetAllClipboardMonitors");   
                }
                // Runs on the STA thread that StaHelper.Go creates.
                var ids = MessageListener.GetAllClipboardMonitors();    
                if (_logger!=null)
                {
                    _logger.Log("After GetAllClipboardMonitors");
                }
                // The ids array captured here is the same one handed to subscribers.
                CustomThreadPool.QueueUserWorkItem(
                    e =>
                    {
                        try
                        {
                            if (_logger != null)
                            {
                                _logger.Log("Before InvokeClipboardMonitorsRetrieved");
                            }
                            InvokeClipboardMonitorsRetrieved(new ClipboardMonitorsRetriedEventArgs(ids));
                            if (_logger != null)
                            {
                                _logger.Log("After InvokeClipboardMonitorsRetrieved");
                            }
                        }
                        catch(Exception ex)
                        {
                            if (_logger != null)
                            {
                                _logger.Log(ex);
                            }
                        }
                        
                    }
                    , "rwr454ewr10sd23f1ds54rwe6"
                    , long.MaxValue);

            }
            catch (ExternalException ex)
            {
                if (_logger != null)
                {
                    _logger.Log(ex);
                }
            }
            catch(Exception ex)
            {
                if (_logger != null)
                {
                    _logger.Log(ex);
                }
            }
            
        }

        /// <summary>
        /// There is nothing to clear, so Reset only starts a thread that returns at once.
        /// </summary>
        protected override void Clear()
        {
            
        }

        #endregion

        private Logger _logger;
    }
    public class ClipboardMonitorsRetriedEventArgs : EventArgs
    {

        #region Constructors

        public ClipboardMonitorsRetriedEventArgs(int[] ids)
        {
            Ids = ids;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The array exactly as GetAllClipboardMonitors returned it; the constructor does not copy
        /// it.
        /// </summary>
        public int[] Ids { get; private set; }

        #endregion
    }
}
