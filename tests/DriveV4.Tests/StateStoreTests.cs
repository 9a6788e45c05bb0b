using System.Data;
using callback.ZenteVan.Core.Synchronization;

namespace DriveV4.Tests;

/// <summary>
/// The sync framework's state store: the SQLiteStateProvider a MultiPointSynchronizer makes for
/// itself (through stubs/SqlNado, on a temporary database file), used through the synchronizer's
/// end points as the framework uses it.
/// </summary>
public sealed class StateStoreTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("statestore-").FullName;

    private string DbPath => Path.Combine(_dir, "state.db");

    /// <summary>
    /// The synchronizer's own state provider, on the test's database file. Its file system only
    /// gives the root: the project's one file system (LocalFileSystem) needs Windows volume ids.
    /// </summary>
    private MultiPointSynchronizer NewSynchronizer(bool readOnly = false)
    {
        var options = new MultiPointSynchronizerOptions { ContentDownloaderPath = Path.Combine(_dir, "sources"), IsStateReadOnly = readOnly };
        options.StateProviderProperties["filepath"] = DbPath;
        return new MultiPointSynchronizer("test", options: options);
    }

    private sealed class RootOnlyFileSystem : ISyncFileSystem
    {
        public string RootId => "root";
        public EndPointSynchronizer EndPointSynchronizer { get; set; } = null!;
        public bool HasCapability(SyncFileSystemCapability capability) => false;
    }

    private static StateSyncEntry Entry(string id, string parentId, string name, SyncEntryAttributes attributes = default, long size = 0) => new()
    {
        Id = id,
        ParentId = parentId,
        Name = name,
        Attributes = attributes,
        Size = size,
        LastWriteTime = new DateTimeOffset(2026, 12, 1, 10, 30, 15, TimeSpan.FromHours(9)),
        CreationTime = new DateTimeOffset(2026, 11, 30, 8, 0, 0, TimeSpan.Zero),
    };

    [Fact]
    public void EntriesAreKeptAndReturnedAcrossARestart()
    {
        var file = Entry("f1", "d1", "a.txt", size: 14);
        file.SetExtendedDataValue("hash", "c0ffee");
        using (var mps = NewSynchronizer())
        {
            var ep = mps.AddEndPoint("local", new RootOnlyFileSystem());
            mps.StateProvider.SaveEntry(ep, Entry("d1", "root", "Docs", SyncEntryAttributes.Directory));
            mps.StateProvider.SaveEntry(ep, file);
            file.Size = 20;
            mps.StateProvider.SaveEntry(ep, file);
        }

        // A state opened read-only reads the same entries and is disposed without a stop.
        using (var mps = NewSynchronizer(readOnly: true))
            Assert.Equal("f1", mps.StateProvider.GetEntryByFilePath(mps.AddEndPoint("local", new RootOnlyFileSystem()), Path.Combine("Docs", "a.txt"))?.Id);

        using (var mps = NewSynchronizer())
        {
            var ep = mps.AddEndPoint("local", new RootOnlyFileSystem());
            var state = mps.StateProvider;
            var path = Path.Combine("Docs", "a.txt");

            var found = state.GetEntryByFilePath(ep, path);
            Assert.NotNull(found);
            Assert.Equal("f1", found.Id);
            Assert.Equal(20, found.Size);
            Assert.Equal(file.LastWriteTime, found.LastWriteTime);
            Assert.Equal(file.CreationTime, found.CreationTime);
            Assert.Equal("c0ffee", found.GetNullifiedExtendedDataValue("hash"));
            Assert.Equal(path, state.GetEntryFilePath(ep, "f1"));
            Assert.True(state.GetEntry(ep, "d1").IsDirectory);
            Assert.Equal(new[] { "d1", "f1" }, state.EnumerateEntries(ep, "root", new SyncEnumerateEntriesOptions { Level = EnumerationLevel.AllChildren }).Select(e => e.Id));
            Assert.Equal(new[] { "d1" }, state.EnumerateEntries(ep, "root").Select(e => e.Id));

            state.DeleteEntries(ep, "d1");
            Assert.Empty(state.EnumerateEntries(ep, null));
        }
    }

    /// <summary>Names are unique among siblings of one end point; each end point has a table of its own.</summary>
    [Fact]
    public void ASecondEntryOfTheSameNameUnderOneParentIsRefused()
    {
        using var mps = NewSynchronizer();
        var local = mps.AddEndPoint("local", new RootOnlyFileSystem());
        var remote = mps.AddEndPoint("remote", new RootOnlyFileSystem());
        mps.StateProvider.SaveEntry(local, Entry("a1", "root", "a.txt"));

        Assert.Throws<ConstraintException>(() => mps.StateProvider.SaveEntry(local, Entry("a2", "root", "a.txt")));
        mps.StateProvider.SaveEntry(remote, Entry("a2", "root", "a.txt"));

        Assert.Equal("a1", mps.StateProvider.GetEntryByFilePath(local, "a.txt")?.Id);
        Assert.Equal("a2", mps.StateProvider.GetEntryByFilePath(remote, "a.txt")?.Id);
    }

    /// <summary>A change kept inside a state transaction that is rolled back is gone; a committed one stays, with its id given by the store.</summary>
    [Fact]
    public void ARolledBackTransactionKeepsNothing()
    {
        using var mps = NewSynchronizer();
        var state = mps.StateProvider;
        StateSyncChange Change(string entryId) => new()
        {
            EventEndPointIdentifier = "local",
            EntryId = entryId,
            ParentEntryId = "root",
            FilePath = entryId + ".txt",
            EventType = SyncFileSystemEventType.Created,
        };

        state.BeginTransaction("outer");
        state.SaveChange(Change("kept"));
        state.BeginTransaction("inner");
        state.SaveChange(Change("dropped"));
        state.RollbackTransaction("inner");
        state.CommitTransaction("outer");

        var change = Assert.Single(state.EnumerateChanges());
        Assert.Equal("kept", change.EntryId);
        Assert.NotEqual(0, change.Id);
        Assert.Equal(change.EntryId, state.GetChange(change.Id).EntryId);
    }

    public void Dispose() => Directory.Delete(_dir, true);
}
