/*
 * Supplies the license for ShellFolder. At runtime a saved key becomes the license and is pushed
 * into the instance; otherwise a machine key, if found, is saved in the context and an empty
 * license is returned.
 */
using System.ComponentModel;
using System;
using nsoftware.core;

namespace callback.ZenteVan {

internal class ShellFolderExtraValues:LicenseProvider{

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
				((ShellFolder)instance).RuntimeLicense = rtk;
			}
			if (lic != null) return lic;
		}
		if (lic == null) {
			string lic2 = null;
			int foundIn = 0;
			try {
				// Lookup exceptions are swallowed, leaving lic2 null so nothing is saved.
				lic2 = KeyCheck.CheckMachineKey(1, type, ref foundIn);
			} catch (Exception) {}
			if (lic2 != null) {
				context.SetSavedLicenseKey(type, lic2);
			}
		}
		return new NLicense(null);
	}

}
}
