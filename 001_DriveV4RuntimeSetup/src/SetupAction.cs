using System.Xml.Serialization;

namespace DriveV4.RuntimeSetup
{
    /// <summary>
    /// Specifies what operation the setup executable should perform.
    /// </summary>
    public enum SetupAction
    {
        /// <summary>
        /// Install.
        /// </summary>
        Install,

        /// <summary>
        /// Uninstall.
        /// </summary>
        Uninstall
    }
}
