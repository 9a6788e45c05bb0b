/*
 * Exception that carries an integer code next to its message, plus static helpers that read a
 * message and a code from any exception. When built from another exception, the code and message
 * are taken from it. A CoreException keeps its own; a SocketException supplies its socket error
 * number; anything else gets SYSERR and a "System error: " prefix.
 */
using System;
using System.Security.Cryptography;
using System.Net.Sockets;

namespace nsoftware.core
{
	class CoreException : Exception
	{
		public const int APPLICATION_ERROR = -1;
		public const int ERROR = 0;
		public const int USERERR = 699;
		public const int SYSERR = 700;

		private int code;

		public static string GetExceptionMessage(Exception e) 
		{			            
			// A type initializer failure also reports its inner exception's message after a CRLF,
			// since the actual cause is carried there.
			if (e is TypeInitializationException) {
				return e.Message + "\r\n" + e.InnerException.Message;
			}

			return e.Message;
		}

		public static string GetExceptionMessage(Exception e, bool trimWSP) 
		{			
			string message = GetExceptionMessage(e);

			if (message != null && trimWSP) {
				// Trims only space, tab, CR and LF from both ends; a message made only of these
				// becomes "".
				int s = 0, t = message.Length - 1;

				for (; s <= t; s++) {
					if (message[s] != ' ' && message[s] != '\t' && message[s] != '\r' && message[s] != '\n') {
						break;
					}
				}

				for (; t >= s; t--) {
					if (message[t] != ' ' && message[t] != '\t' && message[t] != '\r' && message[t] != '\n') {
						break;
					}
				}

				if (s > t) {
					message = "";
				}
				else {
					message = Converter.GetSubstring(message, s, t + 1);
				}
			}

			return message;
		}

		public static string GetExceptionMessageOrDefault(Exception e, string defaultText)
		{
			string message = GetExceptionMessage(e);

			if (message == null || message.Length == 0) {
				return defaultText;
			}

			return message;
		}

		public static int GetExceptionCode(Exception e) 
		{			
			return GetCode(e);
		}

		private static int GetCode(Exception e) 
		{
			if (e is CoreException) {
				return ((CoreException)e).GetCode();
			}

			if (e is SocketException) {
				// Outside Windows the SocketError enum value is used instead of ErrorCode.
				if (!Cnx.IsWindows()) {
					return (int)((SocketException)e).SocketErrorCode;
				}

				return ((SocketException)e).ErrorCode;
			}
			
			return SYSERR;
		}

		private static string GetMessage(Exception e) 
		{
			if (e is CoreException) {
				return ((CoreException)e).GetMessage();
			}
						
			return "System error: " + GetExceptionMessage(e);
		}

		public CoreException(Exception e, int code, string message):base(message, e) 
		 {			
			this.code = code;
		}

		public CoreException(int code, string message):this(null, code, message)
		{
		}

		/// <summary>
		/// A message-only exception gets code ERROR (0).
		/// </summary>
		public CoreException(string message):this(0, message)
		{
		}

		public CoreException(Exception e, string message):this(e, GetCode(e), message) 
		{
		}

		public CoreException(Exception e):this(e, GetMessage(e))
		{
		} 

		public virtual int GetCode()
		{
			return this.code;
		}

		public virtual string GetMessage()
		{
			return Message;
		}

	}
}
