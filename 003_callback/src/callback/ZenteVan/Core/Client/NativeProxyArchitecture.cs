namespace callback.ZenteVan.Core.Client
{
    /// <summary>
    /// Machine type a native proxy DLL is built for; Invalid matches no proxy.
    /// </summary>
    public enum NativeProxyArchitecture
    {
        Invalid,
        x86,
        x64,
        arm64
    }
}
