namespace callback.ZenteVan.Core.WindowsShell
{
    /// <see cref="https://learn.microsoft.com/en-us/windows/win32/api/shlwapi/ne-shlwapi-assocclass"/>
    public enum ASSOCCLASS : int
    {
        /// <summary>The pszKey parameter points to a key under HKEY_CLASSES_ROOT, or is NULL. Reading begins at that key. If pszKey is NULL or points to an empty string, reading begins in the HKEY_CLASSES_ROOT key.</summary>
        ASSOCCLASS_SHELL_KEY,
        
        /// <summary>
        /// Members without explicit values count up from 0 in native order. ASSOCCLASS_PROGID_KEY
        /// is 1 and ASSOCCLASS_PROTOCOL_STR is 11, so no member may be inserted or moved.
        /// </summary>
        ASSOCCLASS_PROGID_KEY,
        
        /// <summary>The pszKey parameter points to a ProgID value name such as "Word.Document.12".</summary>
        ASSOCCLASS_PROGID_STR,
        
        ASSOCCLASS_CLSID_KEY,
        
        /// <summary>The pszKey parameter points to a string representing a CLSID.</summary>
        ASSOCCLASS_CLSID_STR,
        
        ASSOCCLASS_APP_KEY,
        
        /// <summary>The pszKey parameter points to an application executable file or a previous entry in AppID within HKEY_CLASSES_ROOT.</summary>
        ASSOCCLASS_APP_STR,
        
        /// <summary>
        /// The members ending in _KEY take a registry key handle, while the _STR members take a
        /// string.
        /// </summary>
        ASSOCCLASS_SYSTEM_STR,
        
        ASSOCCLASS_FOLDER,
        
        ASSOCCLASS_STAR,
        
        /// <summary>Looks up the data in the ProgID. Does not go any further when traveling through the registry - if it does not contain information lookup fails.</summary>
        ASSOCCLASS_FIXED_PROGID_STR,
        
        /// <summary>The pszKey parameter points to a protocol name such as https.</summary>
        ASSOCCLASS_PROTOCOL_STR
    }
}
