/*
 * Delegate type for a single object-to-object conversion step.
 */
using System.Net.Sockets;
using Microsoft.Win32;
using System.Net.NetworkInformation;

namespace nsoftware.core
{
	internal delegate object WrapUnwrap(object o);
}
