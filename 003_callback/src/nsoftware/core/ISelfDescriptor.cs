/*
 * Exposes a string array of property names and a serialize-or-not flag.
 */
using System.Net.Sockets;
using System.Security.Authentication;

namespace nsoftware.core
{
	public interface ISelfDescriptor
	{
		string[] GetDescriptiveProps();
		bool GetShouldSerialize();
	}
}
