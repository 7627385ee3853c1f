/*
 * Process-wide logger that passes each message, its type and an optional stack trace to NewEvent
 * subscribers; with none attached, messages are dropped.
 */
namespace PrisaZo.Logging
{
	public class Logger
	{
		public static Logger mSingleton = new Logger();
		public delegate void LogEvent( eLogEventType iType, string iMessage, string iStackTrace );
		public event LogEvent NewEvent;

		public enum eLogEventType
		{
			Error = 0,
			Warning,
			Info
		}

		private Logger()
		{

		}

		public static Logger Singleton
		{
			get
			{
				return mSingleton;
			}
		}

		public void newLogEvent( eLogEventType iType, string iText, string iStackTrace = null )
		{
			if( NewEvent != null )
			{
				NewEvent( iType, iText, iStackTrace );
			}
		}
	}
}
