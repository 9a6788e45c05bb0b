/*
 * Describes where a shell item's thumbnail comes from: an image file, an icon resource plus index,
 * or both, and turns that into the location objects requested later. Constructors pass their paths
 * through NormalizePath, so relative paths resolve against the running executable's folder.
 * GetAsImage and GetAsIcon return null when the matching location is absent, and GetImageAsIcon
 * reuses the image location as an icon when UseImageAsIcon is set.
 */
using System;
using System.Diagnostics;
using System.IO;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core
{
    public class ShellThumbnail
    {
        public ShellThumbnail()
        {
            UseImageAsIcon = true;
        }

        public ShellThumbnail(string imageLocation) : this()
        {
            if (imageLocation == null)
            {
                throw new ArgumentNullException(nameof(imageLocation));
            }

            this.ImageLocation = NormalizePath(imageLocation);
        }

        /// <summary>
        /// Chains through the icon constructor, which chains to the default one, so UseImageAsIcon
        /// is true and the icon is set and checked before the image argument is checked.
        /// </summary>
        public ShellThumbnail(string imageLocation, string iconLocation, int iconIndex) : this(iconLocation, iconIndex)
        {
            if (imageLocation == null)
            {
                throw new ArgumentNullException(nameof(imageLocation));
            }

            this.ImageLocation = NormalizePath(imageLocation);
        }

        public ShellThumbnail(string iconLocation, int iconIndex) : this()
        {
            if (iconLocation == null)
            {
                throw new ArgumentNullException(nameof(iconLocation));
            }

            this.IconLocation = NormalizePath(iconLocation);
            this.IconIndex = iconIndex;
        }

        /// <summary>
        /// Null, blank, rooted and percent-containing paths are returned unchanged; any other path
        /// is joined to the main module's folder. For example, icons\a.ico in a process started
        /// from C:\App\app.exe becomes C:\App\icons\a.ico.
        /// </summary>
        private static string NormalizePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return path;
            }

            if (Path.IsPathRooted(path))
            {
                return path;
            }

            if (path.IndexOf("%", StringComparison.Ordinal) >= 0)
            {
                return path;
            }

            return Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), path);
        }

        /// <summary>
        /// The object initializer sets IconLocation directly and skips NormalizePath, so the
        /// relative shell32.dll name stays exactly as written.
        /// </summary>
        public static readonly ShellThumbnail Folder = new ShellThumbnail
        {
            IconLocation = @"shell32.dll",
            IconIndex = 4
        };

        public virtual string ImageLocation { get; set; }

        public virtual IEIFLAG ImageOptions { get; set; }

        public virtual string IconLocation { get; set; }

        public virtual int IconIndex { get; set; }

        public virtual bool UseImageAsIcon { get; set; }

        public virtual GILOUT IconOptions { get; set; }

        /// <summary>
        /// The GILIN argument is not read here; the result uses only the stored IconLocation,
        /// IconIndex and IconOptions.
        /// </summary>
        public virtual ShellThumbnailAsIcon GetAsIcon(GILIN inOptions)
        {
            if (this.IconLocation == null)
            {
                return null;
            }

            return new ShellThumbnailAsIcon(this.IconLocation) { Index = IconIndex, Options = IconOptions };
        }

        /// <summary>
        /// Requests a 32 by 32 image, but in this class the size does not change the result; only
        /// ImageLocation does. The returned icon gets the image's location but not its Index or
        /// Options.
        /// </summary>
        public virtual ShellThumbnailAsIcon GetImageAsIcon(GILIN inOptions)
        {
            if (!this.UseImageAsIcon)
            {
                return null;
            }

            var image = (ShellThumbnailAsImage)GetAsImage(32, 32);

            if (image == null)
            {
                return null;
            }

            return new ShellThumbnailAsIcon(image.Location);
        }

        public virtual ShellThumbnailAsImage GetAsImage(int width, int height)
        {
            if (ImageLocation == null)
            {
                return null;
            }

            return new ShellThumbnailAsImage(ImageLocation) { Options = ImageOptions };
        }
    }

    public class ShellThumbnailAsIcon : IconLocation
    {
        public ShellThumbnailAsIcon(string location)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            this.Location = location;
        }

        public override string ToString()
        {
            return this.Location;
        }
    }

    public class ShellThumbnailAsImage
    {
        public ShellThumbnailAsImage(string location)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            this.Location = location;
        }

        public virtual string Location { get; }

        public virtual IEIFLAG Options { get; set; }

        public override string ToString()
        {
            return this.Location;
        }
    }
}
