using Microsoft.Windows.ApplicationModel.Resources;
using Microsoft.Windows.Globalization;

namespace DriveV4;

/// <summary>
/// Reads the app's strings (Strings/&lt;language&gt;/Resources.resw) in the language the user chose.
/// </summary>
public static class LocalizeHelper
{
    private static readonly ResourceManager ResourceManager = new();
    private static ResourceContext _context = ResourceManager.CreateResourceContext();

    /// <summary>
    /// Strings read from now on, and the x:Uid strings of views created from now on, follow the
    /// given language (e.g. "ja-JP").
    /// </summary>
    public static void SetLanguage(string language)
    {
        var context = ResourceManager.CreateResourceContext();
        context.QualifierValues["Language"] = language;
        _context = context;
        ApplicationLanguages.PrimaryLanguageOverride = language;
    }

    /// <summary>
    /// A key with no string (e.g. a server's own error text passed on as a key) is returned as is.
    /// </summary>
    public static string GetLocalizedString(string key)
    {
        return ResourceManager.MainResourceMap.TryGetValue("Resources/" + key, _context)?.ValueAsString ?? key;
    }
}
