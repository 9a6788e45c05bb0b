namespace callback.ZenteVan.Core.Utilities
{
    /// <summary>
    /// The type of a Win32 resource: an RT_ value, or RT_NAMED for a type given by name.
    /// </summary>
    public enum ResourceType
    {
        RT_NAMED = 0,
        RT_STRING = 6,
    }
}
