/*
 * Static helpers that give Java-style operations a .NET implementation. They cover a millisecond
 * clock, monitor wait and notify, DNS lookup by address family, and dictionary access under the
 * map's SyncRoot lock. They also provide null-aware vector search, socket endpoint queries, file
 * moves, path joining, and stream readers and writers with a charset fallback. The methods share
 * no state and each call stands alone. Wait, WaitUntilNotify and NotifyAll require the caller to
 * already hold the lock on the object passed in.
 */
using System;
using System.Text;
using System.Net;   
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Collections;
using System.IO;
using System.Threading;

using nsoftware.core.j2cs;

namespace nsoftware.core
{
	class CPlatform
	{
		public static long TimeNow() 
		{
            // Subtracting the tick count of the Unix epoch and dividing the 100-nanosecond ticks
            // by 10000 gives milliseconds since the epoch in UTC.
            return ((DateTime.UtcNow.Ticks - 621355968000000000L) / 10000);
		}

		public static void ArrayCopy(byte[] source, int sourceOffset, byte[] destination, int destinationOffset, int length) 
		{
			Array.Copy(source, sourceOffset, destination, destinationOffset, length);
		}

		public static Thread GetCurrentThread() 
		{            
			return Thread.CurrentThread;
		}

		public static void NotifyAll(Object syncObj) 
		{
			Monitor.PulseAll(syncObj);
		}

		/// <summary>
		/// Monitor.Wait releases the lock while waiting and reacquires it before returning. This
		/// happens whether it was woken by NotifyAll or the timeout in milliseconds ran out.
		/// </summary>
		public static void Wait(Object syncObj, int timeout) 
		{
			Monitor.Wait(syncObj, timeout);
		}

		public static void WaitUntilNotify(Object syncObj) 
		{
			Monitor.Wait(syncObj);
		}

		public static string GetHostName() 
		{
			return Dns.GetHostName();
		}

		public static bool IsIPv6Address(IPAddress address) 
		{
			return (address.AddressFamily == AddressFamily.InterNetworkV6);
		}

		public static bool IsIPv6(string address)
		{
			try
			{
				IPAddress addr = null;
				// Text that is not an IP literal, such as a host name, yields false instead of an
				// exception.
				if (!IPAddress.TryParse(address, out addr))
					return false;
				return (addr.AddressFamily == AddressFamily.InterNetworkV6);
			}
			catch (Exception e)
			{
				return false;
			}
		}

		/// <summary>
		/// Returns the first address of the requested family, in the order DNS returned them.
		/// Lookup errors are wrapped in CoreException. A host with only IPv6 addresses asked for
		/// IPv4 fails with an ERROR-coded CoreException naming the host.
		/// </summary>
		public static IPAddress ResolveHostAddress(string hostName, bool ipv6) 
		{
			IPAddress[] addresses = null;

			try {
				addresses = Dns.GetHostAddresses(hostName);
			}
			catch (Exception e) {
				throw new CoreException(e);
			}

			for (int i = 0; i < addresses.Length; i++) {
				if (ipv6 && IsIPv6Address(addresses[i])) {
					return addresses[i];
				}
                
				if (!ipv6 && !IsIPv6Address(addresses[i])) {
					return addresses[i];
				}
			}

			throw new CoreException(CoreException.ERROR, "Could not detect an IPv" + ((ipv6) ? "6" : "4") + " address for hostname \"" + hostName + "\".");
		}

		public static string GetHostAddress(string hostName, bool ipv6) 
		{
			return ResolveHostAddress(hostName, ipv6).ToString();
		}
	
		/// <summary>
		/// A failed lookup, or one that returns no addresses, produces a one-element array holding
		/// an empty string, so callers always get at least one entry.
		/// </summary>
		public static string[] GetHostAddressAll(string hostName) 
		{
			string[] addrs = new string[] { "" };
			try {
				IPAddress[] ips = null;
                ips = Dns.GetHostAddresses(hostName);
				if (ips.Length > 0)
					addrs = new string[ips.Length];
				for (int i = 0; i < ips.Length; i++)
					addrs[i] = ips[i].ToString();
			}
			catch (Exception e) {
				addrs = new string[] { "" };
			}
			return addrs;
		}

		public static string GetHostAddress(bool ipv6) 
		{
			return GetHostAddress(GetHostName(), ipv6);
		}

		public static string GetHostAddress() 
		{
			return GetHostAddress(false);
		}
		
		/// <summary>
		/// These map helpers exclude one another only among callers that lock the same SyncRoot;
		/// code that touches the map directly is not serialized with them.
		/// </summary>
		public static object Get(IDictionary map, object key) 
		{
			lock (map.SyncRoot) {
				return map[key];
			}
		}

		public static void Put(IDictionary map, object key, object value)
		{
			lock (map.SyncRoot) {
				map[key] = value;
			}
		}
		
		public static void Remove(IDictionary map, object key) 
		{
			lock (map.SyncRoot) {
				map.Remove(key);
			}
		}

		public static void Clear(IDictionary map) 
		{
			lock (map.SyncRoot) {
				map.Clear();
			}
		}

		public static bool ContainsKey(IDictionary map, object key) 
		{
			lock (map.SyncRoot) {
				return map.Contains(key);
			}
		}

		public static void Insert(JavaVector vector, int index, object value) 
		{
			vector.Insert(index, value);
		}

		public static int IndexOf(JavaVector vector, object value) 
		{
			return IndexOf(vector, value, 0);
		}

		/// <summary>
		/// Each stored element is compared by calling its own Equals, and two nulls count as equal.
		/// A startIndex at or past Count returns -1.
		/// </summary>
		public static int IndexOf(JavaVector vector, object value, int startIndex) 
		{
			for (int i = startIndex; i < vector.Count; i++) {
				object obj = vector[i];
                if ((obj == null && value == null) || (obj != null && obj.Equals(value))) {
					return i;
				}
			}

			return -1;
		}

		public static int LastIndexOf(JavaVector vector, object value) 
		{
			for (int i = vector.Count - 1; i >= 0; i--) {
				object obj = vector[i];
                if ((obj == null && value == null) || (obj != null && obj.Equals(value))) {
					return i;
				}
			}

			return -1;
		}

		public static IEnumerator Keys(IDictionary map) 
		{
			// A Hashtable is cloned so the returned enumerator walks a snapshot and is not
			// invalidated when the original changes later. Other IDictionary types are enumerated
			// live.
			if (map is System.Collections.Hashtable) {
				map = (IDictionary)((Hashtable)map).Clone();
			}

			return Enumerator(map.Keys);
		}

		public static IEnumerator Enumerator(ICollection c) 
		{
			return c.GetEnumerator();
		}

		public static int Size(IDictionary map) 
		{
			return map.Count;
		}

		/// <summary>
		/// A null socket, or one with no local endpoint, yields 0. The endpoint is cast to
		/// IPEndPoint, so the socket must use an IP address family.
		/// </summary>
		public static int GetLocalPort(Socket s) 
		{
			if (s == null) {
				return 0;
			}

			if (s.LocalEndPoint == null) {				
				return 0;
			}

			return  ((IPEndPoint)s.LocalEndPoint).Port;
		}
	
		public static string GetLocalHost(Socket s) 
		{
			if (s == null) {
				return "";
			}

			if (s.LocalEndPoint == null) {
				return "";
			}

			return  ((IPEndPoint)s.LocalEndPoint).Address.ToString();
		}

		public static bool MoveFile(JavaFile src, JavaFile dest) 
		{
			return CPlatform.MoveFile(src.GetAbsolutePath(), dest.GetAbsolutePath());			
		}

		/// <summary>
		/// A directory source is moved inside destPath under its own name, and the method returns
		/// true; any failure surfaces as an exception from Directory.Move. A file goes inside
		/// destPath when that is a directory and is otherwise renamed to destPath, and the rename
		/// result is returned.
		/// </summary>
		public static bool MoveFile(String srcFile, String destPath) 
		{
			JavaFile dest = new JavaFile(destPath);			
			JavaFile src = new JavaFile(srcFile);

			if (src.IsDirectory()) {
				Directory.Move(srcFile, Path.Combine(destPath, src.GetName()));
			}
			else {
				if (dest.IsDirectory()) {
					return src.RenameTo(new JavaFile(Path.Combine(destPath, src.GetName())));
				}
				else {
					return src.RenameTo(dest);
				}
			}	

			return true;
		}

		/// <summary>
		/// Joins without validation. An empty side returns the other side, and a subDir starting
		/// with a slash or backslash is returned unchanged. Doubled backslashes become "/", a "/"
		/// is added after rootDir if missing, and every "/" is then replaced with the value derived
		/// from JavaFile.separator. For example, "root" and "a/b" become "root/a/b" before that
		/// final replacement.
		/// </summary>
		public static string PathCombineNoChecks(string rootDir, string subDir)
		{
			if (rootDir == null || rootDir.Length == 0)
			{
				return subDir;
			}

			if (subDir == null || subDir.Length == 0)
			{
				return rootDir;
			}

			if (subDir.StartsWith("\\", StringComparison.InvariantCultureIgnoreCase) || subDir.StartsWith("/", StringComparison.InvariantCultureIgnoreCase))
			{
				return subDir;
			}

			rootDir = rootDir.Replace("\\\\", "/");
			subDir = subDir.Replace("\\\\", "/");

			String buff = rootDir;
            if (!buff.EndsWith("/", StringComparison.InvariantCultureIgnoreCase)) {
				buff += "/";
			}
			buff += subDir;
			
			return buff.Replace("/", JavaFile.separator.Replace("\\\\", "\\\\\\\\"));
		}

		public static string GetRemoteHost(Socket s) 
		{
			if (s == null || s.RemoteEndPoint == null) {
				return "";
			}

			return  ((IPEndPoint)s.RemoteEndPoint).Address.ToString();
		}

		public static int GetRemotePort(Socket s) 
		{
			if (s == null || s.RemoteEndPoint == null) {
				return 0;
			}

			return  ((IPEndPoint)s.RemoteEndPoint).Port;
		}

		/// <summary>
		/// Any exception while building or checking the path yields false.
		/// </summary>
		public static bool Exists(string file) 
		{
			try {
				return new JavaFile(file).Exists();
			}
			catch (Exception e) {
				return false;
			}
		}

		public static TextReader GetBufferedReader(CoreStream inputStream) 
		{	        
			return new StreamReader(inputStream);
		}
	
		/// <summary>
		/// Encoding.GetEncoding throws for an unknown charset name, and the catch then falls back
		/// to StreamReader's default encoding instead of failing.
		/// </summary>
		public static TextReader GetBufferedReader(CoreStream inputStream, string charset) 
		{
			try {
                return new StreamReader(inputStream, Encoding.GetEncoding(charset));
			}
			catch {
				return new StreamReader(inputStream);
			}
		}

		public static TextWriter GetBufferedWriter(CoreStream outputStream) 
		{
			return new StreamWriter(outputStream);
		}

        public static TextWriter GetBufferedWriter(CoreStream outputStream, string charset)
        {
            try
            {
                return new StreamWriter(outputStream, Encoding.GetEncoding(charset));
            }
            catch
            {
                return new StreamWriter(outputStream);
            }
        }

		public static long GetStreamLength(CoreStream inputStream)
		{
			
			try {
				// Remaining length is exact for seekable base streams; when that throws an
				// IOException, or NotSupportedException for a stream that can't seek, Available()
				// is used, and 0 when both fail.
				Stream s = inputStream.BaseStream;
				return s.Length - s.Position;
			}
			catch (IOException e) {
			}
			catch (NotSupportedException e) {
			}

			try {
				return inputStream.Available();
			}
			catch (IOException e) {
			}            

			return 0; 
		}

		/// <summary>
		/// Null, empty, and names containing a NUL character return false before the file system is
		/// queried.
		/// </summary>
		public static bool GetFileExistsSafe(string file) 
		{
			if (file == null || file.Length == 0) {
				return false;
			}

			if (file.IndexOf('\0') >= 0) {
				return false;
			}

			return new JavaFile(file).Exists();
		}
	}	
}
