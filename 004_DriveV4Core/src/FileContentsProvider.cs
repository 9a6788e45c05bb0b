/*
 * Keeps a local on-disk cache of file contents, one file per node id, stored as BasePath/<first
 * eight characters of the id>/<id>. GetFileContents downloads the whole file through the API
 * client when the cache file is missing, then reads a byte range from disk. Writing, resizing,
 * hashing, moving and deleting act directly on that same cache file. Download failures are
 * remembered per node, so a repeat request within the retry interval fails at once. Copies can be
 * placed in a stash folder under names that do not clash, and PurgeAsync and TrimAsync delete
 * unprotected cache files by age or by total size.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.IO.Hashing;

namespace DriveV4.Core;

public class FileContentsProvider : IFileContentsProvider
{
    /// <summary>
    /// After a failed download of a node, FetchContentsAsync refuses to try that node again until
    /// this much time has passed.
    /// </summary>
    internal static readonly TimeSpan DownloadRetryInterval = TimeSpan.FromSeconds(30.0);
    /// <summary>
    /// Once this many failures are recorded, the whole failure map is cleared before the next entry
    /// is added, which keeps its size bounded.
    /// </summary>
    private const int FailedDownloadsLimit = 1024;
    private DriveEnvironments _environments;
    private IApiClient _apiClient;
    private ILogContextFactory _logContextFactory;
    private TimeProvider _timeProvider;
    /// <summary>
    /// Maps a node id to the UTC time of its most recent failed download. An entry is removed when
    /// a later download of that node succeeds.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, DateTimeOffset> _failedDownloads;

    public FileContentsProvider(
      DriveEnvironments environments,
      IApiClient apiClient,
      ILogContextFactory logContextFactory,
      TimeProvider timeProvider)
    {
      this._environments = environments;
      this._apiClient = apiClient;
      this._logContextFactory = logContextFactory;
      this._timeProvider = timeProvider;
      // Fixed at construction, so every cache path, purge and size computation works under this
      // folder.
      this.BasePath = this._environments.FileContentsFolder;
      this._failedDownloads = new ConcurrentDictionary<Guid, DateTimeOffset>();
    }

    private string BasePath { get; }

    public Memory<byte> GetFileContents(Guid nodeId, long position, int length)
    {
      // Blocks the calling thread until the download, if one is needed, and the read have both
      // finished.
      return this.GetFileContentsAsync(nodeId, position, length).ConfigureAwait(false).GetAwaiter().GetResult();
    }

    private async Task<Memory<byte>> GetFileContentsAsync(
      Guid nodeId,
      long position,
      int length)
    {
      Memory<byte> fileContentsAsync;
      // A missing cache file is first downloaded whole. Any failure, including the fast-fail for a
      // recent failure, propagates out of the read.
      if (!await this.FileExistsAsync(nodeId).ConfigureAwait(false))
      {
        await this.FetchContentsAsync(nodeId).ConfigureAwait(false);
      }
      // A zero length returns empty memory without opening the file, so the position is not
      // checked in that case.
      if (length == 0)
        fileContentsAsync = new Memory<byte>();
      else
        fileContentsAsync = await this.ReadFileAsync(nodeId, position, length).ConfigureAwait(false);
      return fileContentsAsync;
    }

    public async Task WriteFileContentsAsync(
      Guid nodeId,
      Stream contents,
      long position,
      FileAttributes? attributes = null)
    {
      // The stream is copied from its current position.
      string path = this.CreateCacheFilePath(nodeId);
      string directoryName = Path.GetDirectoryName(path) ?? throw new NullReferenceException("WriteFile Path is null");
      if (!Directory.Exists(directoryName))
        Directory.CreateDirectory(directoryName);
      // Up to 10 attempts 200 ms apart; after the last failure the method throws, like
      // WriteFileContents.
      for (int i = 0; i < 10; ++i)
      {
        try
        {
          // OpenOrCreate does not truncate, so bytes outside the written range are kept. Seeking
          // past the end makes the copy extend the file.
          FileStream fileStream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read);
          try
          {
            fileStream.Seek(position, SeekOrigin.Begin);
            await contents.CopyToAsync((Stream) fileStream);
            return;
          }
          finally
          {
            // The stream is disposed before a retry, or before the method returns.
            if (fileStream != null)
              await fileStream.DisposeAsync();
          }
        }
        catch (IOException ex)
        {
          using (LogContext logContext = this._logContextFactory.Create("FileContentsProvider:WriteFileContentsAsync"))
          {
            logContext.Builder.LogMessage(path + "(" + ex.Message + ")");
            await Task.Delay(200);
          }
        }
      }
      throw new IOException("Failed to write cache file: " + path);
    }

    public void WriteFileContents(
      Guid nodeId,
      Memory<byte> contents,
      long position,
      FileAttributes? attributes = null)
    {
      string cacheFilePath = this.CreateCacheFilePath(nodeId);
      // The parent folder is created once, before the retry loop.
      string directoryName = Path.GetDirectoryName(cacheFilePath) ?? throw new NullReferenceException("WriteFile Path is null");
      if (!Directory.Exists(directoryName))
        Directory.CreateDirectory(directoryName);
      IOException innerException = (IOException) null;
      // Up to ten attempts with no delay between them.
      for (int index = 0; index < 10; ++index)
      {
        try
        {
          using (FileStream fileStream = new FileStream(cacheFilePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read))
          {
            fileStream.Seek(position, SeekOrigin.Begin);
            fileStream.Write(contents.Span);
            return;
          }
        }
        catch (IOException ex)
        {
          // Only the last IOException is kept and is attached as the inner exception of the final
          // error.
          innerException = ex;
          using (LogContext logContext = this._logContextFactory.Create("FileContentsProvider:WriteFileContents"))
            logContext.Builder.LogMessage(cacheFilePath + "(" + ex.Message + ")");
        }
      }
      throw new IOException("Failed to write cache file: " + cacheFilePath, (Exception) innerException);
    }

    public void DeleteFileContents(Guid nodeId)
    {
      string cacheFilePath = this.CreateCacheFilePath(nodeId);
      // Deleting a node that has no cache file does nothing.
      if (!File.Exists(cacheFilePath))
        return;
      File.Delete(cacheFilePath);
    }

    public void FetchContents(
      Guid nodeId)
    {
      this.FetchContentsAsync(nodeId).ConfigureAwait(false).GetAwaiter().GetResult();
    }

    private async Task FetchContentsAsync(Guid nodeId)
    {
      LogContext logContext = this._logContextFactory.Create("FileContentsProvider:FetchContentsAsync");
      try
      {
        if (!await this.FileExistsAsync(nodeId).ConfigureAwait(false))
        {
          TimeProvider timeProvider = this._timeProvider;
          DateTimeOffset dateTimeOffset;
          // Example: a failure recorded at 10:00:00 makes calls at 10:00:29 throw without
          // contacting the API; at 10:00:30 the interval has fully elapsed, so the download is
          // tried again.
          if (this._failedDownloads.TryGetValue(nodeId, out dateTimeOffset) && timeProvider.GetUtcNow() - dateTimeOffset < DownloadRetryInterval)
            throw new IOException($"Download failed recently. Retry after {DownloadRetryInterval.TotalSeconds} seconds {nodeId.ToString()}");
          string cacheFilePath = this.CreateCacheFilePath(nodeId);
          string directoryName = Path.GetDirectoryName(cacheFilePath) ?? throw new NullReferenceException("WriteFile Path is null");
          if (!Directory.Exists(directoryName))
            Directory.CreateDirectory(directoryName);
          try
          {
            // The API client writes the download straight to the cache path.
            await this._apiClient.DownloadFileContentsAsync(nodeId, cacheFilePath).ConfigureAwait(false);
          }
          catch (Exception ex)
          {
            logContext.Builder.LogError("Download failed " + nodeId.ToString());
            logContext.Builder.LogException(ex);
            // Clearing the whole map also forgets the throttle on every other node that failed
            // recently.
            if (this._failedDownloads.Count >= FailedDownloadsLimit)
              this._failedDownloads.Clear();
            this._failedDownloads[nodeId] = this._timeProvider.GetUtcNow();
            // Rethrows after recording, so callers still see the original error.
            throw;
          }
          DateTimeOffset removedTimestamp;
          // A success clears any earlier failure record for this node.
          this._failedDownloads.TryRemove(nodeId, out removedTimestamp);
          logContext.Builder.LogMessage("Prefetch " + nodeId.ToString());
        }
        else
          logContext.Builder.LogMessage("Already exists " + nodeId.ToString());
      }
      finally
      {
        if (logContext != null)
          ((IDisposable) logContext).Dispose();
      }
    }

    public string CreateStashFolder(string name)
    {
      int num = 1;
      while (true)
      {
        // Tries name, then "name (2)", "name (3)" and so on, skipping any name already taken by a
        // file or a folder. No " (1)" variant is ever produced.
        string str = Path.Combine(this._environments.StashFolder, num == 1 ? name : $"{name} ({num.ToString()})");
        if (!Directory.Exists(str) && !File.Exists(str))
        {
          Directory.CreateDirectory(str);
          return str;
        }
        ++num;
      }
    }

    public void StashConflictFile(
      Guid nodeId,
      string stashFolder,
      string relativePath)
    {
      // Backslashes in relativePath become the platform separator. For example, "docs\a.txt"
      // becomes docs/a.txt under the stash folder on Unix, and its subfolders are created first.
      string path = Path.Combine(stashFolder, relativePath.Replace('\\', Path.DirectorySeparatorChar));
      Directory.CreateDirectory(Path.GetDirectoryName(path));
      // The copy never overwrites, because GetAvailableStashPath supplies a free name.
      File.Copy(this.CreateCacheFilePath(nodeId), this.GetAvailableStashPath(path), false);
    }

    public string StashConflictFile(
      Guid nodeId,
      string name)
    {
      string path = Path.Combine(this._environments.StashFolder, name);
      string cacheFilePath = this.CreateCacheFilePath(nodeId);
      File.Copy(cacheFilePath, this.GetAvailableStashPath(path), false);
      // Returns the cache file's path, not the path of the stash copy.
      return cacheFilePath;
    }

    private string GetAvailableStashPath(string path)
    {
      if (!File.Exists(path))
        return path;
      string directoryName = Path.GetDirectoryName(path);
      string withoutExtension = Path.GetFileNameWithoutExtension(path);
      string extension = Path.GetExtension(path);
      DateTimeOffset localNow = this._timeProvider.GetLocalNow();
      // The timestamp is the local time in yyyyMMdd-HHmmss form, so "a.txt" becomes "a
      // (<stamp>).txt". Further clashes become "a (<stamp>) (2).txt" and so on.
      string str = $"{withoutExtension} ({localNow.ToString("yyyyMMdd-HHmmss")})";
      int num = 1;
      while (true)
      {
        string str1 = Path.Combine(directoryName, (num == 1 ? str : $"{str} ({num.ToString()})") + extension);
        if (!File.Exists(str1))
          return str1;
        ++num;
      }
    }

    public void SetFileSize(Guid nodeId, long size)
    {
      string cacheFilePath = this.CreateCacheFilePath(nodeId);
      if (!File.Exists(cacheFilePath))
        return;
      // SetLength either truncates the cache file to size or extends it. If there is no cache
      // file, the call returns without doing anything.
      using (FileStream fileStream = new FileStream(cacheFilePath, FileMode.Open, FileAccess.Write, FileShare.Read))
        fileStream.SetLength(size);
    }

    public bool TryGetFileHash(Guid nodeId, [NotNullWhen(true)] out string? fileHash)
    {
      string cacheFilePath = this.CreateCacheFilePath(nodeId);
      if (!File.Exists(cacheFilePath))
      {
        fileHash = (string) null;
        return false;
      }
      Crc32 crc32 = new Crc32();
      byte[] hash;
      using (FileStream stream = File.OpenRead(cacheFilePath))
        ((NonCryptographicHashAlgorithm) crc32).Append((Stream) stream);
      // Crc32 gives its bytes little-endian. Reversing them makes the lowercase hex read most
      // significant byte first, giving eight hex characters.
      hash = ((NonCryptographicHashAlgorithm) crc32).GetCurrentHash();
      Array.Reverse<byte>(hash);
      fileHash = Convert.ToHexStringLower(hash);
      return true;
    }

    public void MoveContents(
      Guid sourceNodeId,
      Guid destinationNodeId,
      LogContext? logContext = null,
      bool allowMissingSource = false)
    {
      string cacheFilePath1 = this.CreateCacheFilePath(sourceNodeId);
      string cacheFilePath2 = this.CreateCacheFilePath(destinationNodeId);
      if (!Directory.Exists(Path.GetDirectoryName(cacheFilePath2)))
        Directory.CreateDirectory(Path.GetDirectoryName(cacheFilePath2));
      logContext?.Builder.LogMessage("MoveContents " + cacheFilePath1 + " to " + cacheFilePath2);
      // Without allowMissingSource, a missing source makes File.Move throw.
      if (allowMissingSource && !File.Exists(cacheFilePath1))
      {
        logContext?.Builder.LogMessage("Source cache does not exist. Skip moving.");
      }
      else
      {
        if (!File.Exists(cacheFilePath2))
        {
          File.Move(cacheFilePath1, cacheFilePath2);
          return;
        }
        // File.Replace overwrites the destination with the source and removes the source. It is
        // retried up to ten times with no delay.
        for (int index = 0; index < 10; ++index)
        {
          try
          {
            File.Replace(cacheFilePath1, cacheFilePath2, (string) null);
            return;
          }
          catch (IOException)
          {
            logContext?.Builder.LogMessage("IOException");
          }
        }
        logContext?.Builder.LogMessage("Fallback to copy");
        // If the source cannot be deleted after the copy, both files remain; the failure is only
        // logged.
        File.Copy(cacheFilePath1, cacheFilePath2, true);
        try
        {
          File.Delete(cacheFilePath1);
        }
        catch (IOException)
        {
          logContext?.Builder.LogMessage("Failed to delete source after copy");
        }
      }
    }

    private async Task<Memory<byte>> ReadFileAsync(
      Guid nodeId,
      long position,
      int length)
    {
      string filePath = this.CreateCacheFilePath(nodeId);
      if (!File.Exists(filePath))
        throw new FileNotFoundException(filePath);
      if (position < 0L)
        throw new ArgumentOutOfRangeException(nameof (position), "Position must be non-negative.");
      if (length < 0)
        throw new ArgumentOutOfRangeException(nameof (length), "Length must be non-negative.");
      FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
      try
      {
        // A read that starts exactly at or past the end throws. Example: with a 100-byte file,
        // position 100 throws, while position 90 with length 20 returns 10 bytes.
        if (position >= fileStream.Length)
          throw new ArgumentOutOfRangeException(nameof (position), "Position is beyond the end of the file.");
        fileStream.Seek(position, SeekOrigin.Begin);
        byte[] buffer = new byte[length];
        // A short read is continued from where the stream stopped, up to 10 reads, until the
        // buffer is full or the end of the file is reached; only the bytes read are returned.
        int read = 0;
        for (int index = 0; index < 10; ++index)
        {
          int count = await fileStream.ReadAsync(buffer, read, length - read, new CancellationToken());
          read += count;
          if (read == length || count == 0)
            break;
        }
        Memory<byte> memory = buffer.AsMemory<byte>(0, read);
        return memory;
      }
      finally
      {
        if (fileStream != null)
          await fileStream.DisposeAsync();
      }
    }

    private async Task<bool> FileExistsAsync(
      Guid nodeId)
    {
      // The check itself is synchronous; its result is only wrapped in a completed task.
      return await Task.FromResult<bool>(File.Exists(this.CreateCacheFilePath(nodeId)));
    }

    public string CreateCacheFilePath(
      Guid nodeId)
    {
      string str = nodeId.ToString();
      // The default Guid format starts with eight hex digits, so the folder is named after the
      // first group. Example: 0a1b2c3d-… is stored as BasePath/0a1b2c3d/0a1b2c3d-….
      return Path.Combine(this.BasePath, str.Substring(0, 8), str);
    }

    public async Task PurgeAsync(
      TimeSpan threshold,
      IReadOnlySet<Guid> protectedNodeIds)
    {
      // Deletes unprotected files older than threshold anywhere under the cache, and removes
      // folders left empty, except the base folder itself.
      await this.CleanDirectoryAsync(this.BasePath, threshold, protectedNodeIds);
    }

    public long GetCacheSize()
    {
      // Sums the lengths of every file under BasePath, including those in subfolders.
      return new DirectoryInfo(this.BasePath).EnumerateFiles("*", SearchOption.AllDirectories).Sum<System.IO.FileInfo>((Func<System.IO.FileInfo, long>) (x => x.Length));
    }

    public async Task TrimAsync(
      long size,
      IReadOnlySet<Guid> protectedNodeIds)
    {
      // Returns only when size is strictly larger than the total, so a cache exactly at size is
      // still trimmed.
      if (size > this.GetCacheSize())
        return;
      DirectoryInfo directoryInfo = new DirectoryInfo(this.BasePath);
      TimeSpan threshold = new TimeSpan();
      // Visits folders oldest creation time first. The zero threshold deletes every unprotected
      // file written before now. The size is rechecked after each folder. Example: a target of 500
      // against 800 keeps cleaning folders until the total drops below 500.
      foreach (DirectoryInfo directory in directoryInfo.EnumerateDirectories("*", SearchOption.AllDirectories).OrderBy<DirectoryInfo, DateTime>((Func<DirectoryInfo, DateTime>) (x => x.CreationTime)))
      {
        await this.CleanDirectoryAsync(directory.FullName, threshold, protectedNodeIds);
        if (size > this.GetCacheSize())
          break;
      }
    }

    private async Task CleanDirectoryAsync(
      string directory,
      TimeSpan threshold,
      IReadOnlySet<Guid> protectedNodeIds)
    {
      string[] files = Directory.GetFiles(directory);
      DateTimeOffset utcNow = this._timeProvider.GetUtcNow();
      foreach (string file in files)
      {
        Guid result;
        // Only files whose name parses as a GUID found in protectedNodeIds are kept regardless of
        // age; any other name is eligible for deletion.
        if (!Guid.TryParse(Path.GetFileName(file), out result) || !protectedNodeIds.Contains(result))
        {
          DateTime lastWriteTimeUtc = File.GetLastWriteTimeUtc(file);
          // A UTC last-write time converts to a zero-offset DateTimeOffset, so the age is computed
          // in UTC.
          if (utcNow - new DateTimeOffset(lastWriteTimeUtc) > threshold)
            File.Delete(file);
        }
      }
      string[] directories = Directory.GetDirectories(directory);
      foreach (string subDirectory in directories)
      {
        // Subfolders are cleaned first, so folders they empty can be removed on the way back up.
        await this.CleanDirectoryAsync(subDirectory, threshold, protectedNodeIds);
      }
      // The base folder is never removed, even when empty.
      if (directory != this.BasePath && Directory.GetFiles(directory).Length == 0 && Directory.GetDirectories(directory).Length == 0)
        Directory.Delete(directory);
    }
}
