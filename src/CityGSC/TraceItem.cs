/*
 * One trace record: the session that logged it, its level, time and text.
 */
using System;

namespace City.Server
{
	public class TraceItem : MarshalByRefObject
	{
		public int SessionId;
		public TraceType Level;
		public DateTime Time;
		public string Message;
	}
}
