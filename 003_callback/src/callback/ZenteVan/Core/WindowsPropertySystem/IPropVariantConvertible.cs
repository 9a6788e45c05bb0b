namespace callback.ZenteVan.Core.WindowsPropertySystem
{
    /// <summary>
    /// Provides an implementation that can deserialize the native PROPVARIANT inside MANAGED code.
    /// </summary>
    public interface IPropVariantConvertible
    {
        /// <summary>
        /// Return a managed object that represents the PROPVARIANT.
        /// </summary>
        public object GetValue();
    }
}
