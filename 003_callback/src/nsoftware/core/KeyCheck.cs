using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using callback.ZenteVan;

namespace nsoftware.core {
	/// <summary>
	/// The licence check of the components. No key is valid here: CheckRuntimeKey and
	/// CheckFIPSLicense refuse every key, no machine key is ever found, and no key yields a licence
	/// id. There is no key, setting or switch that lets a check pass.
	/// </summary>
	internal static class KeyCheck {
		/// <summary>
		/// Product code sent to the licensing site.
		/// </summary>
		internal const string PROD = "ZenteVan";

		private const string NO_LICENSE = "No valid runtime license was found. A valid license must be installed before using this product.";

		/// <summary>
		/// Set by ZenteVan.CheckLicense for the .NET Standard package; the check is the same either
		/// way.
		/// </summary>
		internal static bool IsNetStandard;

		/// <summary>
		/// Set by Config("SetEditionAndPlat=..."); kept for LicenseInfo, the check does not depend on
		/// it.
		/// </summary>
		private static string editionAndPlat = "";

		/// <summary>
		/// Refuses the key: it throws for every key, null and empty included.
		/// </summary>
		internal static void CheckRuntimeKey(int product, Type type, string key) {
			throw new ZenteVanException(NO_LICENSE);
		}

		/// <summary>
		/// Looks for a licence installed on this machine. None is ever found: the result is null
		/// and foundIn is 0.
		/// </summary>
		internal static string CheckMachineKey(int product, Type type, ref int foundIn) {
			foundIn = 0;
			return null;
		}

		/// <summary>
		/// The form that reports why no licence was found: it throws, leaving code and licenseNode
		/// as they were.
		/// </summary>
		internal static string CheckMachineKey(int product, Type type, ref int code, ref string licenseNode, bool showDialog) {
			throw new ZenteVanException(NO_LICENSE);
		}

		/// <summary>
		/// The licence id of a key, as hex: none, so always "".
		/// </summary>
		internal static string GetLicenseIdAsHex(string key) {
			return "";
		}

		internal static string GetLicenseInfo(int product, Type type, string key, string extra) {
			return "No valid license" + (editionAndPlat.Length > 0 ? " (" + editionAndPlat + ")" : "") + ".";
		}

		internal static void SetEditionAndPlat(string value) {
			editionAndPlat = value ?? "";
		}

		/// <summary>
		/// Refuses FIPS mode like every other use: it throws for every key.
		/// </summary>
		internal static void CheckFIPSLicense(string key) {
			throw new ZenteVanException(NO_LICENSE);
		}

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern int MessageBoxW(IntPtr hWnd, string text, string caption, uint type);

		/// <summary>
		/// Shows a message box with the buttons given and returns the DialogResult value of the
		/// button pressed. Without Windows, or without a desktop to show it on, nothing is shown
		/// and DialogResult.None is returned.
		/// </summary>
		internal static int ShowMessage(string text, string caption, MessageBoxButtons buttons) {
			if (!Cnx.IsWindows() || !Environment.UserInteractive) {
				return (int)DialogResult.None;
			}
			return MessageBoxW(IntPtr.Zero, text, caption, (uint)buttons);
		}
	}

	/// <summary>
	/// Machine identification for the licence check.
	/// </summary>
	internal static class KeyCheckCore {
		/// <summary>
		/// The node id shown to the user to ask for a key: the machine's name.
		/// </summary>
		internal static string LIC_GETNODEID() {
			return Environment.MachineName;
		}
	}

	/// <summary>
	/// The licence object the components' licence providers hand to LicenseManager: the key bytes
	/// as given (null-terminated), or none.
	/// </summary>
	internal class NLicense : License {
		private byte[] key;

		internal NLicense(byte[] key) {
			this.key = key;
		}

		/// <summary>
		/// The key without its terminating NUL; "" when there is none.
		/// </summary>
		public override string LicenseKey {
			get { return key == null ? "" : System.Text.Encoding.Default.GetString(key).TrimEnd('\0'); }
		}

		public override void Dispose() {
			key = null;
		}
	}

	/// <summary>
	/// Licence context put in place while a component validates under a host that misreports the
	/// usage mode: it reports design time and keeps no saved keys, so the providers look for a
	/// machine key (of which there is none) rather than a saved runtime key.
	/// </summary>
	internal class CustomLicenseContext : LicenseContext {
		public override LicenseUsageMode UsageMode {
			get { return LicenseUsageMode.Designtime; }
		}
	}

	/// <summary>
	/// Results of ShowMessage, by the values of the Windows message box (IDOK = 1, IDCANCEL = 2).
	/// </summary>
	internal enum DialogResult {
		None = 0,
		OK = 1,
		Cancel = 2,
	}
}
