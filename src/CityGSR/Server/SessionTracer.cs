/*
 * A remotable logger bound to one session id. Each level method builds a TraceItem stamped with
 * that id and passes it to TraceManager's queue, where it is later filtered and written on the
 * queue's own thread.
 */
using System;

namespace City.Server
{
    public class SessionTracer : MarshalByRefObject, ISessionTracer
    {
        public SessionTracer(int sessionId)
            : base()
        {
            this.sessionId = sessionId;
        }

        public void Debug(string msg)
        {
            Trace(TraceType.Debug, msg);
        }

        public void Error(string msg)
        {
            Trace(TraceType.Error, msg);
        }

        public void Fatal(string msg)
        {
            Trace(TraceType.Fatal, msg);
        }

        public void Warn(string msg)
        {
            Trace(TraceType.Warn, msg);
        }

        public void Notice(string msg)
        {
            Trace(TraceType.Notice, msg);
        }

        public void Info(string msg)
        {
            Trace(TraceType.Info, msg);
        }

        public void Verbose(string msg)
        {
            Trace(TraceType.Verbose, msg);
        }

        public void Trace(TraceType level, string msg)
        {
            TraceItem item = new TraceItem() { SessionId = this.sessionId, Level = level, Time = DateTime.Now, Message = msg };

            TraceManager.EnqueueTrace(item);
        }

        /// <summary>
        /// Keeps the time supplied by the caller instead of DateTime.Now, so a message relayed
        /// later still carries the time it was produced.
        /// </summary>
        public void Trace(TraceType level, DateTime time, string msg)
        {
            TraceItem item = new TraceItem() { SessionId = this.sessionId, Level = level, Time = time, Message = msg };

            TraceManager.EnqueueTrace(item);
        }

        public override object InitializeLifetimeService()
        {
            // 保证无限的租约周期
            return null;
        }

        /// <summary>
        /// TraceManager prints items whose id is below 1 without a session tag.
        /// </summary>
        private int sessionId;
    }
}
