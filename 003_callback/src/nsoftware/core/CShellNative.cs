/*
 * Runs blocking waits over a shared sync object that is handed to the base class. DoEvents works
 * out the time left from timestart, timeout and timeoutMultiplier, then waits in slices of at most
 * 20 ms. It throws a timeout once the deadline has passed, and it rethrows any pending exception
 * both before and after the wait. SetTimeout and Interrupt notify all waiters on the same object,
 * so a blocked DoEvents wakes early. CRequest pairs a request id with a responded flag.
 */
using System;
using System.Security.Cryptography;
using System.Threading;
using Microsoft.Win32;
/* Imports for OBSARIO Shell */
using callback.ZenteVan;
using callback.ZenteVan.Core;
using callback.ZenteVan.Core.WindowsShell;
using nsoftware.core.j2cs;

namespace nsoftware.core {
	//////////////////////////////////////////////////////////////////////////////////////////
	// CBase Base Class
	//////////////////////////////////////////////////////////////////////////////////////////

	internal class CBase : Cnx
	{
		protected internal CRequest pendingRequest = null;
		protected internal int timeout;
		protected internal long timestart = 0;
		protected internal bool absoluteTimeout = false;
		protected internal bool useDaemonThreads = true;
		protected internal int idleTimeout;
		protected internal long lastActiveStart = 0;
		protected internal Thread masterThread = null;
		JavaVector masterThreadStack = new JavaVector();
		protected internal int timeoutMultiplier = 1000;
		bool fireFromMasterThread = true;
		protected internal bool synchronizeEvents = false;

		private bool useCustomAWTEventQueue = true;

		internal CBase(Object syncObj) : base(syncObj)
		{
			try
			{
				try
				{
					// GUI availability is taken from whether the constructing thread has a
					// SynchronizationContext, and any failure here falls back to false.
					SetGuiAvailable(System.Threading.SynchronizationContext.Current != null);
				}
				catch (System.Exception)
				{
					SetGuiAvailable(false);
				}
			}
			catch (CoreException)
			{
			}
		}
		private bool guiAvailable = false;
		private String threadCulture = "";
		private String threadUICulture = "";
		private int m_LogLevel = 1;

		internal void DoEvents()
		{
			// With timestart 0, 100 ms is used; otherwise timestart 10000, timeout 5 and
			// multiplier 1000 at time 12000 leave 3000 ms.
			int remainingtime = timestart == 0 ? 100 : (int)(timestart + (this.timeout * this.timeoutMultiplier) - JavaSystem.CurrentTimeMillis());
			DoEvents(remainingtime);
		}

		internal virtual void DoEvents(int remainingtime)
		{
			lock (this.syncObj)
			{
				// A negative value means the deadline passed; zero skips the wait but still checks
				// for pending exceptions.
				if (remainingtime < 0)
				{
					throw new CoreException(201, "Timeout.");
				}
				ThrowPendingException();
				if (remainingtime > 0)
				{
					// Each call waits at most 20 ms, so callers looping on DoEvents recheck the
					// deadline and pending errors often.
					CPlatform.Wait(syncObj, remainingtime > 20 ? 20 : remainingtime);
				}
				ThrowPendingException();
			}
		}

		internal virtual void PopMasterThread()
		{
			// Restores the master thread saved last, or clears it when nothing is saved.
			if (masterThreadStack.Count > 0)
			{
				masterThread = (Thread)masterThreadStack[masterThreadStack.Count - 1];
				masterThreadStack.RemoveAt(masterThreadStack.Count - 1);
			}
			else
			{
				masterThread = null;
			}
		}

		public virtual void SetTimeout(int timeout)
		{
			lock (this.syncObj)
			{
				// With the default multiplier of 1000, this cap keeps timeout in milliseconds
				// (2147483000) within int range.
				if (timeout > 2147483)
				{
					timeout = 2147483;
				}

				this.timeout = timeout;
				CPlatform.NotifyAll(syncObj);
			}
		}

		public virtual int GetTimeout()
		{
			return timeout;
		}

		internal virtual void Interrupt()
		{
			lock (syncObj)
			{
				// The interrupt reaches waiters as a pending exception, which DoEvents throws on
				// its next check.
				SetPendingException(new CoreException(MYERR_INTERRUPTED, "Interrupted."));
				CPlatform.NotifyAll(syncObj);
			}
		}

		public override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (!disposed)
				{
					Interrupt();
				}
			}
		}
	}


	//////////////////////////////////////////////////////////////////////////////////////////
	// CRequest Class
	//////////////////////////////////////////////////////////////////////////////////////////

	internal class CRequest
	{
		internal int id;
		internal bool responded;

		internal CRequest(int id)
		{
			this.id = id;
		}
		public int GetId()
		{
			return id;
		}

		public bool GetResponded()
		{
			return responded;
		}

		public void SetResponded(bool b)
		{
			responded = b;
		}

	}
}
