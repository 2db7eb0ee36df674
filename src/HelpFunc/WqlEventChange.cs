/*
 * Wraps a WMI event watcher and passes each arrived event on to subscribers of RegChanged. One
 * constructor builds a RegistryValueChangeEvent query for a single hive, key path and value name,
 * and the other accepts any WQL query text. Callers subscribe, call Start, and finish with Stop or
 * Dispose; once the object is disposed, Start and Stop throw ObjectDisposedException.
 */
using System;
using System.Management;

namespace TaltaLin.HelpFunc
{
    class WqlEventChange: IDisposable
    {
        private bool _disposed = false; 
        ManagementEventWatcher watcher;

        #region Events
        public event EventHandler<EventArrivedEventArgs> RegChanged;
        protected virtual void OnRegChanged(EventArrivedEventArgs e)
        {
            // Copying the delegate to a local means that if a handler is removed between the null
            // check and the call, the call cannot be made on null.
            var handler = RegChanged;
            if (handler !=null)
            {
                handler(this,e);
            }
        }
        #endregion

        public WqlEventChange(string HKEY, string SubPath, string Target)
        {
            // WQL string literals treat a backslash as an escape character, so a path such as
            // SOFTWARE\App must be written as SOFTWARE\\App.
            SubPath = SubPath.Replace("\\", "\\\\");
            var query = new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent WHERE Hive = '" + EscapeWql(HKEY) + "'AND KeyPath = '" + EscapeWql(SubPath) + "' AND ValueName='" + EscapeWql(Target) + "'");
            watcher = new ManagementEventWatcher(query);
            watcher.EventArrived += new EventArrivedEventHandler(watcher_EventArrived);
        }
        public WqlEventChange(string eventquery)
        {
            var query = new WqlEventQuery(eventquery);
            watcher = new ManagementEventWatcher(query);
            watcher.EventArrived += new EventArrivedEventHandler(watcher_EventArrived);
        }

        private static string EscapeWql(string value)
        {
            // Null is returned unchanged; a'b becomes a\'b, so the quote cannot end the literal
            // early.
            return value == null ? value : value.Replace("'", "\\'");
        }

        /// <summary>
        /// RegChanged handlers run on whatever thread the watcher raises this event on, which is
        /// not necessarily the UI thread.
        /// </summary>
        void watcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            OnRegChanged(e);
        }

        public void Start()
        {
            if (_disposed)
                throw new ObjectDisposedException(null, "This instance is already disposed");
            try
            {
                watcher.Start();
            }
            catch {}
        }

        public void Stop()
        {
            if (_disposed)
                throw new ObjectDisposedException(null, "This instance is already disposed");
            try
            {
                watcher.Stop();
            }
            catch { }
        }
        public void Dispose()
        {
            // A second call does nothing. Stop runs before the flag is set; otherwise its disposed
            // check would throw.
            if (_disposed)
                return;
            Stop();
            watcher.EventArrived -= watcher_EventArrived;
            watcher.Dispose();
            _disposed = true;
            GC.SuppressFinalize(this);
        }

    }
}
