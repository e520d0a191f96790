/*
 * Remotable objects with unlimited leases. TraceWatcher holds a server host, an id, a process id
 * and a renderer. TraceRender passes trace items and liveness probes on to whoever subscribes to
 * its events.
 */
using System;
using System.Diagnostics;
using System.Runtime.Remoting.Messaging;

namespace City.Server
{
    public class TraceWatcher : MarshalByRefObject, ITraceWatcher
    {
        public IMapServerHost ServerHost
        {
            get { return this.serverHost; }
        }
        
        public ITraceRender Render
        {
            // The cast throws InvalidCastException for any ITraceRender that is not a TraceRender.
            set { this.render = (TraceRender)value; }
        }

        public int ID
        {
            get { return this.id; }
        }

        public int ProcessID
        {
            set { this.processId = value; }
        }

        public override object InitializeLifetimeService()
        {
            // 保证无限的租约周期
            return null;
        }

        internal MapServerHost serverHost;
        internal TraceRender render;

        internal int id;
        internal int processId;
    }


    public class TraceRender : MarshalByRefObject, ITraceRender
    {
        public event System.Action<object> TestAliveHandler;

        public void TestAlive()
        {
            // Unlike Trace, nothing is caught here, so an exception from a handler, or from having
            // no handler, reaches the caller.
            this.TestAliveHandler(null);
        }

        public event System.Action<TraceItem> TraceHandler;
        public void Trace(TraceItem item)
        {
            try
            {
                // Exceptions are swallowed here, including the one raised when nobody has
                // subscribed.
                this.TraceHandler(item);
            }
            catch 
            {

            }
        }

        public override object InitializeLifetimeService()
        {
            // 保证无限的租约周期
            return null;
        }

        public TraceWatcher Watcher;
    }
}
