using System;
using System.IO;
using callback.ZenteVan.Core.Utilities;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using callback.ZenteVan.Core.WindowsShell;
using Conversions = callback.ZenteVan.Core.Utilities.Conversions;
using System.Runtime.CompilerServices;
using System.Reflection;

namespace callback.ZenteVan.Core.Client
{
	/// <summary>
	/// ZenteVan and .NET class proxy installer.
	/// </summary>
	public class Installer
	{
		/// <summary>
		/// The logger.
		/// </summary>
		public ILogger Logger { get; set; }

		/// <summary>
		/// Shorcut for Log(TraceLevel value, Object arg) { Logger.Log(value, arg); } if Logger is set.
		/// </summary>
		/// <param name="value">Value to log.</param>
		/// <param name="methodName">Method name, set implicitly at compile time.</param>
		public void LogInfo(object value, [CallerMemberName]
		string methodName = null)
		{
			this.Log(TraceLevel.Info, value, methodName);
		}

		/// <summary>
		/// Creates an installer without configuration.
		/// </summary>
		public Installer()
		{			
		}

		/// <summary>
		/// Shorcut for Logger.Log(Object arg) if Logger is set.
		/// </summary>
		/// <param name="value">Value to log.</param>
		/// <param name="methodName">Method name, set implicitly at compile time.</param>
		public virtual void Log(TraceLevel level, object value, [CallerMemberName]
		string methodName = null)
		{			
			this.Logger?.Log(level, value, methodName);	

		}


		/// <summary>
		/// The currently selected shell folder configuration.
		/// </summary>
		public ShellFolderConfiguration Configuration { get; set; }

		internal static void CopyPdb(string source, string destination, bool forceOverwrite)
		{
			// Works on the .pdb beside each path; without a source .pdb nothing is copied and no
			// error is raised.
			source=Path.ChangeExtension(source, ".pdb");
			if (IOUtilities.FileExists(source))
			{
				destination=Path.ChangeExtension(destination, ".pdb");
				if (forceOverwrite || !IsSameFile(source, destination))
				{
					IOUtilities.FileOverwrite(source, destination, true, true);
				}
			}
		}

		internal static bool IsSameFile(string source, string target)
		{
			// A missing target is never the same, so CopyPdb always copies in that case.
			if (!IOUtilities.FileExists(target)) return false;
			// Files count as the same when write time and length match; content is never compared,
			// so an equal-sized rebuild with a preserved timestamp is skipped.
			if (File.GetLastWriteTime(source)!=File.GetLastWriteTime(target)) return false;
			if (new FileInfo(source).Length!=new FileInfo(target).Length) return false;
			return true;
		}
		
		/// <summary>
		/// Checks if folder is supported as data source for programs that use IShellItem.
		/// </summary>
		/// <param name="folderClassId">Folder class id.</param>
		/// <returns>Whether folder supports the IShellItem access.</returns>
		public static bool WantsFORPARSING(Guid folderClassId)
		{
			// Looks under HKCR\CLSID\{guid}\ShellFolder; a missing key means not supported.
			using (var key=Registry.ClassesRoot.OpenSubKey(Path.Combine("CLSID", folderClassId.ToString("B"), "ShellFolder"), false))
			{
				if (key==null) return false;
				// Only the presence of the value counts, so an empty or zero value still returns
				// true.
				return key.GetValue("WantsFORPARSING")!=null;
			}
		}

		/// <summary>
		/// Gets the GetNativeAssemblyName native assembly architecture suffix from framework's Architecture value.
		/// </summary>
		/// <param name="architecture">Framework Architecture.</param>
		public static string GetBitnessString(ProcessorArchitecture architecture)
		{
			// None falls back to the running process, for example IntPtr.Size 4 gives "x86" and 8
			// gives "x64".
			if (architecture==ProcessorArchitecture.None)
			{
				if (IntPtr.Size==4)
					architecture=ProcessorArchitecture.X86;
				else architecture=ProcessorArchitecture.Amd64;
			}

			switch (architecture)
			{
				case ProcessorArchitecture.X86: return "x86";
				case ProcessorArchitecture.Amd64: return "x64";
				// The Arm value is mapped to the 64-bit ARM build; there is no 32-bit ARM suffix.
				case ProcessorArchitecture.Arm: return "ARM64";
				// Any other value, such as IA64 or MSIL, is rejected.
				default: throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Gets full native assembly name by architecture.
		/// </summary>
		/// <param name="architecture">Target architecture, defaults to native Environment.</param>
		/// <param name="throwIfNotFound">Whether to throw exception if assembly was not found</param>
		/// <param name="directoryPath">Directory to find in. Set to null to skip directory assembly filtering.</param>
		/// <returns>Full assembly name.</returns>
		public static string GetNativeAssemblyName(ProcessorArchitecture architecture, string directoryPath=null, bool throwIfNotFound=true)
		{
			Guid id;
			return GetNativeAssemblyName(architecture, directoryPath, throwIfNotFound, out id);
		}

		/// <summary>
		/// Gets full native assembly name by architecture.
		/// </summary>
		/// <param name="architecture">Target architecture, defaults to native Environment.</param>
		/// <param name="throwIfNotFound">Whether to throw exception if assembly was not found</param>
		/// <param name="id">Native assembly build configuration.</param>
		/// <param name="directoryPath">Directory to find in. Set to null to skip directory assembly filtering.</param>
		/// <returns>Full assembly name.</returns>
		public static string GetNativeAssemblyName(ProcessorArchitecture architecture, string directoryPath, bool throwIfNotFound, out Guid id)
		{
			id=Guid.Empty;
			var name=NativeProxy.GetNativeAssemblyName(ToNativeProxyArchitecture(architecture), directoryPath, throwIfNotFound, false);
			if (name!=null)
			{
				// The second dot-separated segment of the name is read as the build configuration
				// GUID; for "name.{guid}.dll", parts[1] is the GUID.
				var parts=name.Split('.');
				if (parts.Length>1)
				{
					// A segment that is not a GUID leaves id as Guid.Empty rather than failing.
					Guid.TryParse(parts[1], out id);
				}
			}
			return name;
		}

		/// <summary>
		/// Gets native assembly path.
		/// </summary>
		/// <param name="configuration">Assembly build configuration.</param>
		/// <returns>Files in specified directory.</returns>
		public string GetNativeAssemblyPath(string configuration)
		{
            // An 8-byte pointer selects x64 and anything else x86, so an ARM64 process gets the
            // x86 lookup here.
            return GetNativeAssemblyPath(IntPtr.Size==8 ? ProcessorArchitecture.Amd64 : ProcessorArchitecture.X86, configuration);
		}

		private static NativeProxyArchitecture ToNativeProxyArchitecture(ProcessorArchitecture architecture)
		{
			switch (architecture)
			{
				case ProcessorArchitecture.Amd64: return NativeProxyArchitecture.x64;
				case ProcessorArchitecture.X86: return NativeProxyArchitecture.x86;
				case ProcessorArchitecture.Arm: return NativeProxyArchitecture.arm64;
				// Invalid matches no proxy, so GetNativeAssemblyPath returns null for unsupported
				// architectures.
				default: return NativeProxyArchitecture.Invalid;
			}
		}

		/// <summary>
		/// Gets native assembly path.
		/// </summary>
		/// <param name="architecture">Native architecture.</param>
		/// <param name="configuration">Assembly build configuration.</param>
		/// <returns>Files in specified directory.</returns>
		public virtual string GetNativeAssemblyPath(ProcessorArchitecture architecture, string configuration)
		{
			var arch=ToNativeProxyArchitecture(architecture);
			return NativeProxy.All
			.FirstOrDefault(p=>p.Architecture==arch&&p.BuildConfiguration.EqualsIgnoreCase(configuration))?.DllPath;
		}

		/// <summary>
		/// Checks if current runtime is .net core.
		/// </summary>
		/// <returns>Whether is .net core.</returns>
		private static readonly Lazy<bool> _isNetCore=new Lazy<bool>(()=>
			!new RegionInfo("en-US").Name.EqualsIgnoreCase("US")
		, true);
		/// <summary>
		/// Checks if current runtime is .net core.
		/// </summary>
		/// <returns>Whether is .net core.</returns>
		public static bool IsNetCore{get{return _isNetCore.Value;}}
	}
}
