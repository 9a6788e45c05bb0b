/*
 * Forwards a message and its level to the optional Logger, along with the caller's member name
 * captured by CallerMemberName; nothing happens when Logger is null.
 */
#region Using Directives

using callback.ZenteVan.Core.Synchronization;
using callback.ZenteVan.Core.Utilities;
using System.Diagnostics;
using System.Runtime.CompilerServices;

#endregion

namespace callback.ZenteVan.Core.Synchronization
{
	//
	// MultiPointSynchronizer.Logging.cs
	//

	public partial class MultiPointSynchronizer
	{
		#region Methods

		public virtual void Log(TraceLevel level, object value, [CallerMemberName] string methodName = null)
		{
			Logger?.Log(level, value, methodName);
		}

		#endregion
	}
}
