using System.Xml.Serialization;

namespace DriveV4.RuntimeSetup
{
    /// <summary>
    /// Specifies the setup execution mode for unattended or interactive operation.
    /// </summary>
    public enum SetupMode
    {
        /// <summary>
        /// Normal, interactive mode.
        /// </summary>
        Normal,

        /// <summary>
        /// Silent mode, suitable for automated deployment.
        /// </summary>
        Silent
    }
}
