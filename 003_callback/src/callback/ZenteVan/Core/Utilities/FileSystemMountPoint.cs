using System;
namespace callback.ZenteVan.Core.Utilities
{
    /// <summary>
    /// Container class for a mount point.
    /// </summary>
    /// <seealso cref="FileSystemHelper.ReadLink(string)"/>
    public sealed class FileSystemMountPoint
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FileSystemMountPoint"/> class.
        /// </summary>
        /// <param name="substituteName">Name of the substitute.</param>
        /// <param name="printName">Name of the print.</param>
        internal FileSystemMountPoint(string substituteName, string printName)
        {
            // Both names are stored as given; neither constructor checks for null or empty values.
            SubstituteName = substituteName;
            PrintName = printName;
        }

        /// <summary>
        /// Gets the name of the substitute.
        /// </summary>
        /// <value>The name of the substitute.</value>
        public string SubstituteName { get; }

        /// <summary>
        /// Gets the name of the print.
        /// </summary>
        /// <value>The name of the print.</value>
        public string PrintName { get; }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // SubstituteName is always the first part of the text, even when it is null; in that
            // case the result is null or starts with the quoted PrintName.
            string value = SubstituteName;
            // PrintName is appended only when it adds something: a null or identical PrintName
            // would just repeat the substitute name. For example "\??\C:\data" with print name
            // "C:\data" gives \??\C:\data "C:\data".
            if (PrintName != null && PrintName != SubstituteName)
            {
                value += $" \"{PrintName}\"";
            }
            return value;
        }
    }

    /// <summary>
    /// Container class for a symbolic link.
    /// </summary>
    /// <seealso cref="FileSystemHelper.ReadLink(string)"/>
    public sealed class FileSystemSymbolicLink
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FileSystemSymbolicLink"/> class.
        /// </summary>
        /// <param name="substituteName">Name of the substitute.</param>
        /// <param name="printName">Name of the print.</param>
        /// <param name="flags">The flags.</param>
        internal FileSystemSymbolicLink(string substituteName, string printName, SYMLINK_FLAGS flags)
        {
            // Flags are kept as received and are not checked against the names.
            SubstituteName = substituteName;
            PrintName = printName;
            Flags = flags;
        }

        /// <summary>
        /// Gets the name of the substitute.
        /// </summary>
        /// <value>The name of the substitute.</value>
        public string SubstituteName { get; }

        /// <summary>
        /// Gets the name of the print.
        /// </summary>
        /// <value>The name of the print.</value>
        public string PrintName { get; }

        /// <summary>
        /// Gets the flags.
        /// </summary>
        /// <value>The flags.</value>
        public SYMLINK_FLAGS Flags { get; }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // This formatting matches FileSystemMountPoint.ToString, so mount points and symbolic
            // links print the same way. Flags never appear in the text.
            string value = SubstituteName;
            if (PrintName != null && PrintName != SubstituteName)
            {
                value += $" \"{PrintName}\"";
            }
            return value;
        }
    }
}
