/*
 * Button sets numbered 0 to 5, with OK as the zero default.
 */
using System.Net.Sockets;
using Microsoft.Win32;
using System.Net.NetworkInformation;

namespace nsoftware.core
{
	public enum MessageBoxButtons
	{
		OK = 0,
		OKCancel = 1,
		AbortRetryIgnore = 2,
		YesNoCancel = 3,
		YesNo = 4,
		RetryCancel = 5,
	}
}
