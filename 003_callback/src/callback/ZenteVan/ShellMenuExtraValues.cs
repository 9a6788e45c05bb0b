/*
 * Supplies the license for ShellMenu. At runtime a saved key becomes the license and is handed to
 * the instance's RuntimeLicense; otherwise a machine key, if found, is saved in the context and an
 * empty license is returned.
 */
using System;
using System.ComponentModel;
using nsoftware.core;

namespace callback.ZenteVan {
internal class ShellMenuExtraValues:LicenseProvider{

	public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
		NLicense lic = null;
		if (context == null) return null;
		if (context.UsageMode == LicenseUsageMode.Runtime) {
			string rtk = null;
			try {
				rtk = context.GetSavedLicenseKey(type, null);
			} catch (Exception) {}
			if (rtk != null) {
				lic = new NLicense(System.Text.Encoding.Default.GetBytes(rtk + "\0"));
				((ShellMenu)instance).RuntimeLicense = rtk;
			}
			if (lic != null) return lic;
		}
		if (lic == null) {
			string lic2 = null;
			int foundIn = 0;
			try {
				// Lookup exceptions are swallowed, leaving lic2 null so nothing is saved.
				lic2 = KeyCheck.CheckMachineKey(2, type, ref foundIn);
			} catch (Exception) {}
			if (lic2 != null) {
				context.SetSavedLicenseKey(type, lic2);
			}
		}
		return new NLicense(null);
	}

}
}
