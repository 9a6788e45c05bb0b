namespace callback.ZenteVan.Core.Client
{
    /// <summary>
    /// How the native proxy starts the server process when a call arrives and no server is
    /// running: a command line (or a shell operation on it) with its arguments, working directory,
    /// show option (SW_* value) and the milliseconds to wait for the server to start listening.
    /// </summary>
    public class ServerStart
    {
        public virtual string CommandLine { get; set; }

        public virtual string Operation { get; set; }

        public virtual string Arguments { get; set; }

        public virtual string WorkingDirectory { get; set; }

        public virtual uint ShowOption { get; set; }

        public virtual uint TimeToWait { get; set; }

        /// <summary>
        /// Writes the settings into an installed project key, where the proxy reads them.
        /// </summary>
        internal void Save(Microsoft.Win32.RegistryKey key)
        {
            key.SetValue("ServerStartCommandLine", CommandLine ?? string.Empty, Microsoft.Win32.RegistryValueKind.String);
            key.SetValue("ServerStartOperation", Operation ?? string.Empty, Microsoft.Win32.RegistryValueKind.String);
            key.SetValue("ServerStartArguments", Arguments ?? string.Empty, Microsoft.Win32.RegistryValueKind.String);
            key.SetValue("ServerStartWorkingDirectory", WorkingDirectory ?? string.Empty, Microsoft.Win32.RegistryValueKind.String);
            key.SetValue("ServerStartShowOption", unchecked((int)ShowOption), Microsoft.Win32.RegistryValueKind.DWord);
            key.SetValue("ServerStartTimeToWait", unchecked((int)TimeToWait), Microsoft.Win32.RegistryValueKind.DWord);
        }
    }
}
