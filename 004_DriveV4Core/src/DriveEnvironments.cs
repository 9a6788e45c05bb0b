/*
 * Holds the folders and files a drive instance uses. Every path except the stash folder is built
 * from AppDataFolder, and the constructor sets fixed names for the data files.
 */
namespace DriveV4.Core;

public class DriveEnvironments
{
    public DriveEnvironments(string appDataFolder, string stashFolder)
    {
        AppDataFolder = appDataFolder;
        StashFolder = stashFolder;
        
        FileSystemDataFilename = "node.dat";

        SyncManagerDataFilename = "sync.dat";
    }

    public string AppDataFolder { get; set; }

    public string StashFolder { get; set; }

    public string UserFolder { get; set; }

    public string FileSystemDataFilename { get; set; }

    /// <summary>
    /// Stays an empty string until UserFolder is set; with AppDataFolder "app" and UserFolder "u1"
    /// it yields app, u1 and node.dat joined by the platform separator.
    /// </summary>
    public string FileSystemDataFile { get { return string.IsNullOrEmpty(this.UserFolder) ? "" : Path.Combine(this.AppDataFolder, this.UserFolder, this.FileSystemDataFilename); } }

    public string SyncManagerDataFilename { get; set; }

    public string SyncManagerDataFile { get { return string.IsNullOrEmpty(this.UserFolder) ? "" : Path.Combine(this.AppDataFolder, this.UserFolder, this.SyncManagerDataFilename); } }

    public string FileContentsFolder { get { return Path.Combine(this.AppDataFolder, "files"); } }

    public string LogFolder { get { return Path.Combine(this.AppDataFolder, "logs"); } }

    public string DevLogFolder { get { return Path.Combine(this.AppDataFolder, "logs", "dev"); } }
}
