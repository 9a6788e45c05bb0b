/*
 * Coordinates several endpoint synchronizers that share one state provider. Endpoints are added
 * before Start, and their event sinks save incoming changes and stamp the time of the latest
 * change. Once no change has arrived for the grouping timeout, a job loop groups pending changes
 * by reporting endpoint and parent path and turns each group into one job per writable
 * destination, then runs the stored jobs one after another or in parallel. When a pass finds no
 * jobs and no pending changes, the stored entries of all endpoints are compared path by path and
 * corrective Created, Changed or ContentChanged changes are queued. Between passes the loop sleeps
 * on stop and run-now signals, and idle tasks are tried at the end of job building. Static helpers
 * turn names into file names and back.
 */
using callback.ZenteVan.Core.Synchronization;
using callback.ZenteVan.Core.Utilities;
using quarora.ZenteVan.Core.Synchronization;
using SqlNado;
using SqlNado.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace callback.ZenteVan.Core.Synchronization
{
	//
	// MultiPointSynchronizer.cs
	//
	public partial class MultiPointSynchronizer : IDisposable
	{

		#region Fields



		/// <summary>
		/// Endpoints in the order they were added; an endpoint's index at insertion becomes its
		/// PriorityAsSource. AddEndPoint and RemoveEndPoint change this only while not started.
		/// </summary>
		private readonly ConcurrentList<EndPointSynchronizer> _endPoints = new ConcurrentList<EndPointSynchronizer>();
		private bool _disposedValue;
		/// <summary>
		/// Pending idle tasks by key; each entry is removed just before it runs, so it runs at most
		/// once.
		/// </summary>
		private readonly ConcurrentDictionary<string, IdleTaskOptions> _idleTasks = new ConcurrentDictionary<string, IdleTaskOptions>();
		/// <summary>
		/// Number of jobs currently executing; changed only through Interlocked in RunJobAsync,
		/// read by the idle-task checks and the job-count log.
		/// </summary>
		private int _jobsRunning;

		/// <summary>
		/// Set by Stop; it is index 0 of the loop's wait handles, so when it and _runJobs are both
		/// set WaitAny reports it and the loop ends.
		/// </summary>
		private readonly AutoResetEvent _stop;
		/// <summary>
		/// Set by DoRunJobs to wake the loop before the grouping timeout runs out.
		/// </summary>
		private readonly AutoResetEvent _runJobs;
		/// <summary>
		/// Set by RunJobs after its loop exits; Stop waits on it.
		/// </summary>
		private readonly AutoResetEvent _stopped;
		/// <summary>
		/// Time of the latest change saved by an event sink. It starts at DateTime.MinValue, so the
		/// first loop pass builds jobs unless a change has arrived before it. RunJobsLoop builds
		/// jobs only once this is older than EventsGroupingTimeout.
		/// </summary>
		private DateTime _lastChangeTime;
		/// <summary>
		/// True when the constructor created the default provider itself; only then does Dispose
		/// dispose the provider.
		/// </summary>
		private readonly bool _disposeStateProvider;

		#region FileNameEscapeHandler

		/// <summary>
		/// Platform-dependent set; each occurrence in a name is replaced by an escape sequence.
		/// </summary>
		private static readonly char[] _invalidChars = Path.GetInvalidFileNameChars();

		/// <summary>
		/// Windows reserved device names, compared against the whole lower-cased name: "CON"
		/// matches, "con.txt" does not.
		/// </summary>
		private static readonly string[] _reservedFileNames = new[]
		{
			"con",
			"prn",
			"aux",
			"nul",
			"com0",
			"com1",
			"com2",
			"com3",
			"com4",
			"com5",
			"com6",
			"com7",
			"com8",
			"com9",
			"lpt0",
			"lpt1",
			"lpt2",
			"lpt3",
			"lpt4",
			"lpt5",
			"lpt6",
			"lpt7",
			"lpt8",
			"lpt9"
		};

		/// <summary>
		/// Start throws SYN0034 when this is above 256 and SYN0004 when there are fewer endpoints
		/// than this; SynchronizeStates returns early below the same count.
		/// </summary>
		internal static int theta1 = 32767;

		/// <summary>
		/// Optional global override. When it is set and useHandler is true, it replaces the
		/// built-in escapes and does all of the unescaping.
		/// </summary>
		public static IFileNameEscapeHandler FileNameEscapeHandler { get; set; }

		/// <summary>
		/// Built-in reserved-name escape: "CON" becomes "?CON?", which UnescapeFileNameToName turns
		/// back into "CON".
		/// </summary>
		public static string EscapeReservedName(string reservedName)
		{
			if (reservedName == null)
				throw new ArgumentNullException(nameof(reservedName));

			return "?" + reservedName + "?";
		}

		/// <summary>
		/// Writes the UTF-16 code unit as four uppercase hex digits, so ':' (0x3A) becomes
		/// "?u003A?". The short cast keeps values above 0x7FFF at four digits, which matches the
		/// Int16 parse used when unescaping.
		/// </summary>
		public static string EscapeInvalidChar(char invalidChar)
		{
			return "?u" + ((short)invalidChar).ToString("X4") + "?";
		}

		/// <summary>
		/// Reserved names and names made only of dots are escaped as a whole; any other name has
		/// each invalid character escaped. The result stays shorter than maxLength, at most 254
		/// characters with the default of 255, and the input instance itself is returned when
		/// nothing was changed.
		/// </summary>
		public static string EscapeNameToFileName(string text, int maxLength = 255, bool useHandler = true)
		{
			if (text == null)
				throw new ArgumentNullException(nameof(text));

			// Passing useHandler false forces the built-in escapes even when a global handler is
			// set.
			IFileNameEscapeHandler? handler = useHandler ? FileNameEscapeHandler : null;
			// IsAllDots is true for the empty string, so an empty name takes this branch and
			// becomes "??" with the built-in escape.
			if (Array.IndexOf(_reservedFileNames, text.ToLowerInvariant()) >= 0 || IsAllDots(text))
			{
				if (handler != null)
				{
					string escaped = handler.EscapeReservedName(text);
					// Handler output is rejected with SYN0027 if it is blank, equals the input
					// ignoring case, is all dots or is itself a reserved name.
					if (String.IsNullOrWhiteSpace(escaped) ||
						Conversions.EqualsIgnoreCase(text, escaped) ||
						IsAllDots(escaped) ||
						Array.IndexOf(_reservedFileNames, escaped.ToLowerInvariant()) >= 0)
						throw new SynchronizationException("SYN0027: type " + handler.GetType() + " doesn't implement EscapeReservedName correctly.");

					return escaped;
				}

				return EscapeReservedName(text);
			}

			// This only sets the initial capacity; the length limit is applied after escaping.
			StringBuilder builder = new StringBuilder(Math.Min(text.Length, maxLength - 1));
			foreach (char c in text)
			{
				if (Array.IndexOf(_invalidChars, c) >= 0)
				{
					if (handler != null)
					{
						string escaped = handler.EscapeInvalidChar(c);
						// Handler output for a character must be non-blank and contain no invalid
						// file name character, otherwise SYN0028.
						if (String.IsNullOrWhiteSpace(escaped) || escaped.Any(c2 => Array.IndexOf(_invalidChars, c2) >= 0))
						{
							throw new SynchronizationException("SYN0028: type " + handler.GetType() + " doesn't implement EscapeInvalidChar correctly.");
						}
						builder.Append(escaped);
					}
					else
					{
						builder.Append(EscapeInvalidChar(c));
					}
				}
				else
					builder.Append(c);
			}

			string resultText = builder.ToString();
			// Truncation keeps maxLength - 1 characters: with maxLength 10, a 12-character result
			// becomes 9 characters.
			if (resultText.Length >= maxLength)
				resultText = resultText.Substring(0, maxLength - 1);

			// A match means no character was escaped and nothing was cut, so the input string is
			// handed back.
			if (Conversions.EqualsIgnoreCase(resultText, text))
				return text;

			return resultText;
		}

		/// <summary>
		/// Reverses the built-in escapes by scanning for pairs of '?'. Blank input is returned as
		/// it is, and a handler in use does the whole job.
		/// </summary>
		public static string UnescapeFileNameToName(string fileName, bool useHandler = true)
		{
			if (String.IsNullOrWhiteSpace(fileName))
				return fileName;

			IFileNameEscapeHandler? handler = useHandler ? FileNameEscapeHandler : null;
			if (handler != null)
				return handler.UnescapeFileName(fileName);

			StringBuilder builder = new StringBuilder(fileName.Length);
			for (int fileIndex = 0; fileIndex < fileName.Length; fileIndex++)
			{
				char c = fileName[fileIndex];
				if (c != '?')
				{
					builder.Append(c);
					continue;
				}

				// The closing '?' is searched from four positions after the opening one. "?u003A?"
				// finds it at index 6, while shorter runs such as "?.?" or "?..?" find none and
				// are copied literally. Because the start is capped at the length, a '?' in last
				// position also finds none, which keeps fileIndex + 1 in range below.
				int nextQuestionIndex = fileName.IndexOf('?', Math.Min(fileName.Length, fileIndex + 4));
				if (nextQuestionIndex < 0)
				{
					builder.Append(c);
					continue;
				}

				// For "?u003A?" at index 0, the code is "003A", which parses as hex to ':'. The
				// index then moves onto the closing '?' so that the loop increment steps past it.
				if (fileName[fileIndex + 1] == 'u')
				{
					string code = fileName.Substring(fileIndex + 2, nextQuestionIndex - fileIndex - 2);
					if (Int16.TryParse(code, NumberStyles.HexNumber, null, out short val))
					{
						builder.Append((char)val);
					}
					else
					{
						// The text between the markers is not valid hex, so the sequence is copied
						// back unchanged.
						builder.Append(c);
						builder.Append('u');
						builder.Append(code);
						builder.Append('?');
					}
					fileIndex += (nextQuestionIndex - fileIndex);
				}
				else
				{
					// Reserved-name form, for example "?CON?": this copies "CON" and leaves the
					// index on the last copied character, then the increment below moves it onto
					// the closing '?', which the loop increment skips.
					for (int i = fileIndex + 1; i < nextQuestionIndex; i++)
					{
						builder.Append(fileName[i]);
						fileIndex++;
					}
					fileIndex++;
				}
			}

			return builder.ToString();
		}

		/// <summary>
		/// True for names made only of '.', and also for the empty string, because Any finds
		/// nothing.
		/// </summary>
		private static bool IsAllDots(string fileName)
		{
			return !fileName.Any(c => c != '.');
		}

		#endregion

		#endregion

		#region EventsHandlers

		/// <summary>
		/// Raised with SyncJobChangedEventType.Run when RunJobAsync starts a job, and with
		/// StateChanged when EnsureParentCreationJob updates a job's error count.
		/// </summary>
		public event EventHandler<SyncJobChangedEventArgs>? JobChanged;

		/// <summary>
		/// Starting fires once Start's checks pass, before endpoints start. Started fires after the
		/// job loop is launched, or after the loop has ended when jobs run in the calling thread.
		/// </summary>
		public event EventHandler<EventArgs>? Starting;

		public event EventHandler<EventArgs>? Started;

		public event EventHandler<EventArgs>? Stopping;

		/// <summary>
		/// Raised by Stop only on the branch where it does not wait for the loop.
		/// </summary>
		public event EventHandler<EventArgs>? Stopped;

		#endregion

		#region Constructors

		/// <summary>
		/// Builds the property bag for the default state provider from the backup flag, the logger
		/// and the read-only open flag, with Options.StateProviderProperties applied on top. When a
		/// stateProvider is supplied, the bag is not used and that provider is not disposed by this
		/// object.
		/// </summary>
		public MultiPointSynchronizer(
			string identifier,
			ISyncStateProvider? stateProvider = null,
			MultiPointSynchronizerOptions? options = null)
		{
			if (identifier == null)
				throw new ArgumentNullException(nameof(identifier));

			LastJobCreationDate = DateTime.Now;
			Identifier = identifier;
			_disposeStateProvider = stateProvider == null;
			Options = options ?? new MultiPointSynchronizerOptions();

			// This ends up null when StateProviderTraceLevel is Off, true when no Options.Logger
			// is set, and otherwise a StateLogger that filters by that level before forwarding to
			// Options.Logger.
			object? logger = null;
			if (Options.StateProviderTraceLevel != TraceLevel.Off)
			{
				if (Options.Logger != null)
					logger = new StateLogger() { _logger = Options.Logger, _level = (TraceLevel)Options.StateProviderTraceLevel! };
				else
					logger = true;
			}

			Dictionary<string, object?> stateProviderProperties = new Dictionary<string, object?>()
			{
				{ "backup", Options.BackupState },
				{ "logger", logger },
			};
			if (Options.IsStateReadOnly)
				stateProviderProperties["options"] = SQLiteOpenOptions.SQLITE_OPEN_READONLY;
			// Applied after the defaults, so a caller's "backup", "logger" or "options" key
			// replaces the computed value.
			foreach (KeyValuePair<string, object?> prop in Options.StateProviderProperties)
				stateProviderProperties[prop.Key] = prop.Value;

			StateProvider = stateProvider ?? GetDefaultSyncStateProvider(identifier, stateProviderProperties);
			Logger = Options.Logger;
			CompletionOnDisposeWaitTimeout = Options.CompletionOnDisposeWaitTimeout;
			EventsGroupingTimeout = Options.EventsGroupingTimeout;
			IdleTasksTimeout = Options.IdleTasksTimeout;
			JobMaximumErrorCount = Options.JobMaximumErrorCount;
			ChecksEntryIdsUnicity = Options.ChecksEntryIdsUnicity;
			IsStateReadOnly = Options.IsStateReadOnly;

			ContentMover = NewContentMover();

			_stop = new AutoResetEvent(false);
			_runJobs = new AutoResetEvent(false);
			_stopped = new AutoResetEvent(false);

			// Asks the provider for its file path through the generic command interface; a null or
			// non-string reply just skips the log line.
			string? fullStatePath = (StateProvider.ExecuteCommand(new Dictionary<string, object?>()
			{
				{ "command", "filepath" },
			}) as string);
			if (fullStatePath != null)
				Log(TraceLevel.Info, "State Provider file path: " + fullStatePath);

			Log(TraceLevel.Info, "Options.BackupState: " + Options.BackupState);
			Log(TraceLevel.Info, "Options.ChecksEntryIdsUnicity: " + Options.ChecksEntryIdsUnicity);
			Log(TraceLevel.Info, "Options.CompletionOnDisposeWaitTimeout: " + Options.CompletionOnDisposeWaitTimeout);
			Log(TraceLevel.Info, "Options.ContentDownloaderPath: " + Options.ContentDownloaderPath);
			Log(TraceLevel.Info, "Options.EventsGroupingTimeout: " + Options.EventsGroupingTimeout);
			Log(TraceLevel.Info, "Options.IdleTasksTimeout: " + Options.IdleTasksTimeout);
			Log(TraceLevel.Info, "Options.IsStateReadOnly: " + Options.IsStateReadOnly);
			Log(TraceLevel.Info, "Options.JobMaximumErrorCount: " + Options.JobMaximumErrorCount);
			Log(TraceLevel.Info, "Options.MaximumNumberOfJobsInParallel: " + Options.MaximumNumberOfJobsInParallel);
			Log(TraceLevel.Info, "Options.StateProviderProperties: " + String.Join(" | ", Options.StateProviderProperties.Select(kv => kv.Key + ": " + kv.Value?.ToString())));
			Log(TraceLevel.Info, "Options.StateProviderTraceLevel: " + Options.StateProviderTraceLevel);
			Log(TraceLevel.Info, "Options.ResolveLockingProcesses: " + Options.ResolveLockingProcesses);
			Log(TraceLevel.Info, "Options.RunJobsInParallel: " + Options.RunJobsInParallel);
			Log(TraceLevel.Info, "Options.StartRunJobsInSameThread: " + Options.StartRunJobsInSameThread);
			Log(TraceLevel.Info, "Options.TemporaryEntryExtension: " + Options.TemporaryEntryExtension);
		}

		#endregion

		#region Properties

		public string Identifier { get; }

		public ISyncStateProvider StateProvider { get; }

		public MultiPointSynchronizerOptions Options { get; }

		public bool IsStateReadOnly { get; }

		public ContentMover ContentMover { get; }

		public int CompletionOnDisposeWaitTimeout { get; }

		public virtual bool ChecksEntryIdsUnicity { get; }

		public ILogger? Logger { get; set; }

		/// <summary>
		/// Set true inside RunJobs, so in background mode it can still be false right after Start
		/// returns. AddEndPoint and RemoveEndPoint throw while it is true.
		/// </summary>
		public bool IsStarted { get; private set; }

		public int EventsGroupingTimeout { get; }

		public int IdleTasksTimeout { get; }

		public int JobMaximumErrorCount { get; }

		/// <summary>
		/// Read-only view of the live endpoint list, not a copy.
		/// </summary>
		public IReadOnlyList<EndPointSynchronizer> EndPoints => _endPoints;

		/// <summary>
		/// Starts at construction time and moves forward whenever BuildNewJobs saves at least one
		/// job.
		/// </summary>
		public virtual DateTime LastJobCreationDate { get; protected set; }

		/// <summary>
		/// Counts consecutive BuildNewJobs passes that saved no job and resets to 0 when one does;
		/// idle tasks compare it with MinZeroJobCreatedRunCount.
		/// </summary>
		public virtual int NoJobCreatedRunCount { get; protected set; }

		public int JobsRunning => _jobsRunning;

		#endregion

		#region Virtual Methods

		/// <summary>
		/// Lets endpoint code raise JobChanged with this synchronizer as the sender.
		/// </summary>
		internal void OnJobChanged(SyncJobChangedEventArgs e) => OnJobChanged(this, e);

		protected virtual void OnStarting(object sender, EventArgs e)
		{
			Starting?.Invoke(sender, e);
		}

		protected virtual void OnStarted(object sender, EventArgs e)
		{
			Started?.Invoke(sender, e);
		}

		protected virtual void OnStopping(object sender, EventArgs e)
		{
			Stopping?.Invoke(sender, e);
		}

		protected virtual void OnStopped(object sender, EventArgs e)
		{
			Stopped?.Invoke(sender, e);
		}

		protected virtual void OnJobChanged(object sender, SyncJobChangedEventArgs e)
		{
			JobChanged?.Invoke(sender, e);
		}

		public override string ToString()
		{
			return Identifier;
		}

		/// <summary>
		/// Checks run in order: writable state, not disposed, the theta1 gates, then at least one
		/// readable and one writable endpoint. A single endpoint that is both the only reader and
		/// the only writer fails with SYN0007. Then endpoints start, each is fully scanned, event
		/// monitoring begins and the job loop is launched.
		/// </summary>
		public virtual void Start()
		{
			CheckStateReadOnly();
			CheckDisposed();

			if (theta1 > 256)
				throw new SynchronizationException("SYN0034: Cannot start synchronizing without a call to Cbshellcore.Initialize.");
			if (EndPoints.Count < theta1)
				throw new SynchronizationException("SYN0004: Cannot start synchronizing as there is zero or one EndPoint only added to the synchronizer.");

			EndPointSynchronizer[] readableEndPoints = EndPoints.Where(ep => ep.FileSystemRead != null).ToArray();
			if (readableEndPoints.Length == 0)
				throw new SynchronizationException("SYN0005: Cannot start synchronizing as there is no EndPoint associated with a readable file system.");

			EndPointSynchronizer[] writableEndPoints = EndPoints.Where(ep => ep.FileSystemWrite != null || ep.FileSystemWriteAsync != null).ToArray();
			if (writableEndPoints.Length == 0)
				throw new SynchronizationException("SYN0006: Cannot start synchronizing as there is no EndPoint associated with a writable file system.");

			if (readableEndPoints.Length == 1 && writableEndPoints.Length == 1 && readableEndPoints[0] == writableEndPoints[0])
				throw new SynchronizationException("SYN0007: Cannot start synchronizing as there is only one EndPoint associated with a readable file system and a writable file system.");

			OnStarting(this, EventArgs.Empty);

			StartEndPoints();
			UpdateEndPoints();
			StartEndPointsEventMonitoring();

			if (Options.StartRunJobsInSameThread)
				// NOTE: Ensure Terminate is not called in the middle of state pulling
				RunJobs().Wait();
			else
				Task.Factory.StartNew(async () => await RunJobs().ConfigureAwait(false), TaskCreationOptions.LongRunning);

			OnStarted(this, EventArgs.Empty);
		}

		/// <summary>
		/// Stops monitoring and endpoints, then signals the loop. When started and waitTimeout is 0
		/// or more, it waits that many milliseconds for the loop to finish and returns whether it
		/// did. Otherwise it raises Stopped and returns false.
		/// </summary>
		public virtual bool Stop(int waitTimeout = 0)
		{
			CheckStateReadOnly();
			CheckDisposed();

			OnStopping(this, EventArgs.Empty);

			foreach (EndPointSynchronizer ep in EndPoints)
				ep.StopEventMonitoring();

			StopEndPoints();

			_stop.Set();
			// With the default waitTimeout of 0, WaitOne returns at once, so the result is true
			// only if the loop had already ended.
			if (IsStarted && waitTimeout >= 0)
			{
				bool result = _stopped.WaitOne(waitTimeout);
				IsStarted = false;
				return result;
			}

			IsStarted = false;
			OnStopped(this, EventArgs.Empty);
			return false;
		}

		/// <summary>
		/// Wakes the loop early. The pass still builds new jobs only if the grouping timeout has
		/// passed since the last change.
		/// </summary>
		public virtual void DoRunJobs()
		{
			CheckStateReadOnly();
			_runJobs?.Set();
		}

		/// <summary>
		/// Full rescan: each endpoint updates its state from the root of its file system, with no
		/// events and all children enumerated.
		/// </summary>
		public virtual void UpdateEndPoints()
		{
			CheckStateReadOnly();
			foreach (EndPointSynchronizer ep in EndPoints)
			{
				ep.UpdateState(ep.FileSystem.RootId, Array.Empty<SyncFileSystemEvent>(), new SyncEnumerateEntriesOptions()
				{
					Level = EnumerationLevel.AllChildren,
				});
			}
		}

		protected virtual void StartEndPoints()
		{
			CheckStateReadOnly();
			foreach (EndPointSynchronizer ep in EndPoints)
				ep.Start();
		}

		protected virtual void StopEndPoints()
		{
			CheckStateReadOnly();
			foreach (EndPointSynchronizer ep in EndPoints)
				ep.Stop();
		}

		protected virtual void StartEndPointsEventMonitoring()
		{
			CheckStateReadOnly();
			foreach (EndPointSynchronizer ep in EndPoints)
				ep.StartEventMonitoring();
		}

		/// <summary>
		/// An empty list or an already cancelled token returns at once. Parallel mode caps
		/// concurrency at MaximumNumberOfJobsInParallel, and sequential mode checks the token
		/// between jobs. RunJobs passes CancellationToken.None, so from there no cancellation
		/// occurs.
		/// </summary>
		protected virtual async Task DoRunJobs(IReadOnlyList<StateSyncJob> jobs, CancellationToken cancellationToken)
		{
			if (jobs == null)
				throw new ArgumentNullException(nameof(jobs));

			if (jobs.Count == 0 || cancellationToken.IsCancellationRequested)
				return;

			if (Options.RunJobsInParallel)
			{
				await TaskUtilities.RunTasksInParallel(jobs, RunJobAsync, cancellationToken, Options.MaximumNumberOfJobsInParallel).ConfigureAwait(false);
			}
			else
			{
				foreach (StateSyncJob jobState in jobs)
				{
					if (cancellationToken.IsCancellationRequested)
						break;
					await RunJobAsync(jobState, cancellationToken).ConfigureAwait(false);
				}
			}
		}

		/// <summary>
		/// One pass of the loop. With a 2000 ms timeout and the last change 500 ms ago, no jobs are
		/// built, stored jobs still run, and then the loop waits up to 2000 ms. The pass returns
		/// false only when the stop signal ends the wait.
		/// </summary>
		protected virtual async Task<bool> RunJobsLoop(WaitHandle[] handles, CancellationToken cancellationToken)
		{
			double elapsed = (DateTime.Now - _lastChangeTime).TotalMilliseconds;
			bool elapsedEnough = elapsed > EventsGroupingTimeout;
			if (elapsedEnough)
				BuildNewJobs();

			// These are all stored jobs, both those just built and those left from earlier passes.
			StateSyncJob[] jobs = StateProvider.EnumerateJobs().ToArray();
			await DoRunJobs(jobs, cancellationToken).ConfigureAwait(false);

			// The extra EnumerateChanges check skips the full comparison while changes are still
			// pending, such as changes that have no destination.
			if (elapsedEnough && jobs.Length == 0)
			{
				// NOTE: Current and new jobs were processed. Do the full state update.
				if (!StateProvider.EnumerateChanges().Any())
					SynchronizeStates();
			}

			return PauseJobsLoopWhileWaitingForEventsGrouping(handles);
		}

		protected virtual bool PauseJobsLoopWhileWaitingForEventsGrouping(WaitHandle[] handles)
		{
			// WaitAny returns 0 for _stop, 1 for _runJobs and WaitHandle.WaitTimeout (258) on
			// timeout, so only the stop signal gives false.
			int wait = WaitHandle.WaitAny(handles, EventsGroupingTimeout);
			return wait > 0;
		}

		/// <summary>
		/// Reconciles stored state across endpoints: orphan entries are deleted, paths missing from
		/// some endpoint get Created changes from a source, and paths present everywhere are
		/// compared pairwise. It touches no file system; it only queues changes that later passes
		/// turn into jobs.
		/// </summary>
		protected virtual void SynchronizeStates()
		{
			CheckStateReadOnly();

			if (EndPoints.Count < theta1)
				return;

			// NOTE: Load all entries

			List<StateEntry> orphanEntries = new List<StateEntry>();
			// Keys ignore case, so "A.txt" from one endpoint and "a.txt" from another are grouped
			// together.
			Dictionary<string, List<EndPointEntry>> entriesByPath = new Dictionary<string, List<EndPointEntry>>(StringComparer.OrdinalIgnoreCase);
			EndPointSynchronizer[] endPoints = EndPoints.ToArray();
			foreach (EndPointSynchronizer ep in endPoints)
			{
				foreach (StateEntry stateEntry in ep.EnumerateStateEntries(null))
				{
					if (stateEntry.RelativeFilePath == null)
					{
						orphanEntries.Add(stateEntry);
						continue;
					}

					if (!entriesByPath.TryGetValue(stateEntry.RelativeFilePath, out List<EndPointEntry>? endPointEntries))
					{
						endPointEntries = new List<EndPointEntry>();
						entriesByPath[stateEntry.RelativeFilePath] = endPointEntries;
					}

					EndPointEntry endPointEntry = new EndPointEntry();
					endPointEntry.Synchronizer = ep;
					endPointEntry.Entry = stateEntry;
					endPointEntries.Add(endPointEntry);
				}
			}

			// NOTE: Delete orphan entries

			foreach (StateEntry orphanEntry in orphanEntries)
			{
				Log(TraceLevel.Warning, "Deleting orphan state entry:" + orphanEntry.Entry.Trace(), nameof(SynchronizeStates));
				orphanEntry.Synchronizer.StateProvider.DeleteEntries(orphanEntry.Synchronizer, orphanEntry.Entry.Id);
			}

			Dictionary<string, PathDiff> pathChangeDiffs = new Dictionary<string, PathDiff>();
			Dictionary<string, PathDiff> pathContentDiffs = new Dictionary<string, PathDiff>();
			foreach (KeyValuePair<string, List<EndPointEntry>> kv in entriesByPath)
			{
				// The path is held by fewer entries than there are endpoints. The source comes
				// from GetSources restricted to the endpoints holding the path, so it is the first
				// readable one in SyncEntrySource order, or null when none is readable.
				if (kv.Value.Count != endPoints.Length)
				{
					// Add missing entries
					foreach (EndPointSynchronizer ep in endPoints)
					{
						SyncEntrySource? source = GetSources(kv.Key, kv.Value.Select(k => k.Synchronizer)).FirstOrDefault();
						if (source == null)
						{
							Log(TraceLevel.Warning, "Cannot find suitable source for path '" + kv.Key + "'.", nameof(SynchronizeStates));
						}
						else if (source.Synchronizer != ep)
						{
							string? fullFilePath = source.Synchronizer.GetEntryFilePath(source.Entry);
							if (fullFilePath == null)
							{
								Log(TraceLevel.Warning, "Cannot determine entry '" + source.Entry + "' file path.", nameof(SynchronizeStates));
							}
							else
							{
								// The Created change is recorded on the source endpoint with the
								// source entry's full path, so job building sends it to the other
								// writable endpoints.
								StateSyncChange? change = source.Synchronizer.AddSyncChange(SyncFileSystemEventType.Created, source.Entry, filePath: fullFilePath);
								if (change != null)
									Log(TraceLevel.Warning, "Added Created sync change for missing entry path '" + kv.Key + "' in endpoint '" + ep + "' from source endpoint '" + source.Synchronizer + "'.", nameof(SynchronizeStates));
							}
						}
					}

					continue;
				}

				// Every ordered pair is visited, so three endpoints give six comparisons per path.
				for (int i = 0; i < kv.Value.Count; i++)
				{
					for (int j = 0; j < kv.Value.Count; j++)
					{
						if (j == i)
							continue;

						StateSyncEntry first = kv.Value[i].Entry.Entry;
						StateSyncEntry second = kv.Value[j].Entry.Entry;

						string? currentFirstContentVersion = first.ContentVersion;
						string? currentSecondContentVersion = second.ContentVersion;
						// ContentVersion is blanked for the comparison and restored in finally, so
						// differing version strings alone do not count as a change.
						first.ContentVersion = null;
						second.ContentVersion = null;
						try
						{
							if (kv.Value[i].Synchronizer.HasEntryChanged(first, second) ||
								kv.Value[j].Synchronizer.HasEntryChanged(second, first))
							{
								if (!pathChangeDiffs.TryGetValue(kv.Key, out PathDiff? values))
								{
									values = new PathDiff();
									pathChangeDiffs.Add(kv.Key, values);
								}

								// The set holds the same EndPointEntry object once, however many
								// pairs add it.
								values.Entries.Add(kv.Value[i]);
								values.Entries.Add(kv.Value[j]);
								// A metadata difference skips the content check for this pair.
								continue;
							}

							if (kv.Value[i].Synchronizer.HasEntryContentChanged(first, second) ||
								kv.Value[j].Synchronizer.HasEntryContentChanged(second, first))
							{
								if (!pathContentDiffs.TryGetValue(kv.Key, out PathDiff? values))
								{
									values = new PathDiff();
									pathContentDiffs.Add(kv.Key, values);
								}

								values.Entries.Add(kv.Value[i]);
								values.Entries.Add(kv.Value[j]);
							}
						}
						finally
						{
							first.ContentVersion = currentFirstContentVersion;
							second.ContentVersion = currentSecondContentVersion;
						}
					}
				}
			}

			// NOTE: compare entries

			PathDiffComparer comparer = new PathDiffComparer(this);
			foreach (KeyValuePair<string, PathDiff> kv in pathChangeDiffs)
			{
				// The entry ranked highest by CompareEntriesForStateSynchronization wins, and its
				// endpoint becomes the source of the queued change.
				EndPointEntry preferedChange = kv.Value.Entries.OrderByDescending(e => e, comparer).First();
				StateSyncChange? change = preferedChange.Synchronizer.AddSyncChange(SyncFileSystemEventType.Changed, preferedChange.Entry.Entry);
				if (change != null)
					Log(TraceLevel.Warning, "Added Changed sync change for path '" + kv.Key + "' from source endpoint '" + preferedChange.Synchronizer + "'.", nameof(SynchronizeStates));
			}

			foreach (KeyValuePair<string, PathDiff> kv in pathContentDiffs)
			{
				EndPointEntry preferedChange = kv.Value.Entries.OrderByDescending(e => e, comparer).First();
				StateSyncChange? change = preferedChange.Synchronizer.AddSyncChange(SyncFileSystemEventType.ContentChanged, preferedChange.Entry.Entry);
				if (change != null)
					Log(TraceLevel.Warning, "Added ContentChanged sync change for path '" + kv.Key + "' from source endpoint '" + preferedChange.Synchronizer + "'.", nameof(SynchronizeStates));
			}
		}

		/// <summary>
		/// A positive result ranks the left entry higher in the descending sort. The order is later
		/// write time, then later creation time, then non-empty over empty; two non-empty entries
		/// of different sizes tie on size. The last rule negates the priority comparison, so a
		/// lower SynchronizationStatePriority wins: left 1 against right 2 gives -(-1) = 1. Paths
		/// that differ even ignoring case throw InvalidOperationException.
		/// </summary>
		protected virtual int CompareEntriesForStateSynchronization(StateEntry leftEntry, StateEntry rightEntry)
		{
			if (leftEntry == null)
				throw new ArgumentNullException(nameof(leftEntry));
			if (rightEntry == null)
				throw new ArgumentNullException(nameof(rightEntry));

			if (!Conversions.EqualsIgnoreCase(leftEntry.RelativeFilePath, rightEntry.RelativeFilePath))
				throw new InvalidOperationException();

			int time = leftEntry.Entry.LastWriteTime.CompareTo(rightEntry.Entry.LastWriteTime);
			if (time != 0)
				return time;

			time = leftEntry.Entry.CreationTime.CompareTo(rightEntry.Entry.CreationTime);
			if (time != 0)
				return time;

			if (leftEntry.Entry.Size == 0L && rightEntry.Entry.Size > 0)
				return -1;

			if (leftEntry.Entry.Size > 0 && rightEntry.Entry.Size == 0L)
				return 1;

			return -leftEntry.Synchronizer.SynchronizationStatePriority.CompareTo(rightEntry.Synchronizer.SynchronizationStatePriority);
		}

		/// <summary>
		/// Collects entries at the path from readable endpoints (all endpoints when null is
		/// passed), sorted by SyncEntrySource's own ordering; callers take the first as the best
		/// source. The list is empty when no readable endpoint has the path.
		/// </summary>
		public virtual IReadOnlyList<SyncEntrySource> GetSources(string relativeFilePath, IEnumerable<EndPointSynchronizer>? endpoints = null)
		{
			if (relativeFilePath == null)
				throw new ArgumentNullException(nameof(relativeFilePath));

			endpoints ??= EndPoints;
			List<SyncEntrySource> result = new List<SyncEntrySource>();
			foreach (EndPointSynchronizer endpoint in endpoints.Where(e => e.FileSystemRead != null))
			{
				StateSyncEntry stateEntry = endpoint.StateProvider.GetEntryByFilePath(endpoint, relativeFilePath);
				if (stateEntry != null)
					result.Add(new SyncEntrySource(endpoint, stateEntry));
			}

			result.Sort();
			return result;
		}

		protected async Task RunJobs()
		{
			CheckStateReadOnly();
			IsStarted = true;

			WaitHandle[] handles = new WaitHandle[] { _stop, _runJobs };
			// Clears signals set before the loop began, so neither an earlier stop nor an earlier
			// run request affects the first wait.
			_stop.Reset();
			_runJobs.Reset();
			while (true)
			{
				try
				{
					if (!await RunJobsLoop(handles, CancellationToken.None).ConfigureAwait(false))
						break;
				}
				catch (Exception ex)
				{
					// Exceptions are logged and the loop waits as after a pass; only the stop
					// signal ends it.
					Log(TraceLevel.Warning, "Error running jobs loop: " + ex, nameof(RunJobs));
					if (!PauseJobsLoopWhileWaitingForEventsGrouping(handles))
						break;
				}
			}

			// Signalled before IsStarted is cleared; Stop's wait ends on this signal.
			_stopped.Set();
			IsStarted = false;
		}

		/// <summary>
		/// Deletes every stored job with at least one recorded error, working from a snapshot of
		/// the job list.
		/// </summary>
		public virtual void DeleteErroredJobs()
		{
			CheckStateReadOnly();

			foreach (StateSyncJob jobState in StateProvider.EnumerateJobs().ToArray())
			{
				if (jobState.ErrorCount > 0)
					StateProvider.DeleteJobs(jobState.Id);
			}
		}

		/// <summary>
		/// The endpoint is looked up by the job's EventEndPointIdentifier, which BuildNewJobs sets
		/// to the destination. An unknown endpoint is logged and the job is left in the store.
		/// </summary>
		protected virtual async Task RunJobAsync(StateSyncJob jobState, CancellationToken cancellationToken)
		{
			if (jobState == null)
				throw new ArgumentNullException(nameof(jobState));

			CheckStateReadOnly();
			EndPointSynchronizer? ep = GetEndPoint(jobState.EventEndPointIdentifier);
			if (ep == null)
			{
				Log(TraceLevel.Warning, "EndPoint '" + jobState.EventEndPointIdentifier + "' cannot be found. Cannot run job " + jobState.Trace() + ".", nameof(RunJobAsync));
				return;
			}

			SyncJob job = new SyncJob(ep, jobState);
			OnJobChanged(new SyncJobChangedEventArgs(SyncJobChangedEventType.Run, job));

			// The counter covers only the endpoint's run, and the finally block lowers it even
			// when the run throws.
			Interlocked.Increment(ref _jobsRunning);
			try
			{
				await ep.RunJobAsync(job, cancellationToken).ConfigureAwait(false);
			}
			finally
			{
				Interlocked.Decrement(ref _jobsRunning);
			}
		}

		/// <summary>
		/// A directory change gets a group keyed by its own path; a file change joins the group of
		/// its parent path, or of Empty at the top level. Whichever change creates a group becomes
		/// its RootChange. Directory "a" and file "a/b.txt" share key "a", while "c.txt" goes under
		/// Empty. Every change must be added to some group, or BuildNewJobs throws SYN0031.
		/// </summary>
		protected virtual void GroupChange(StateSyncChange change, IDictionary<PathSegmentList, StateSyncChangeGroup> groupsByPath)
		{
			if (change == null)
				throw new ArgumentNullException(nameof(change));
			if (groupsByPath == null)
				throw new ArgumentNullException(nameof(groupsByPath));

			if (!groupsByPath.TryGetValue(change.FilePathSegments, out StateSyncChangeGroup? group))
			{
				if (change.IsDirectory)
				{
					group = new StateSyncChangeGroup();
					group.RootChange = change;
					groupsByPath[change.FilePathSegments] = group;
				}
				else
				{
					PathSegmentList parentPath = change.FilePathSegments.Parent ?? PathSegmentList.Empty;
					if (!groupsByPath.TryGetValue(parentPath, out group))
					{
						group = new StateSyncChangeGroup();
						group.RootChange = change;
						groupsByPath[parentPath] = group;
					}
				}
			}

			group.Changes.Add(change);
		}

		/// <summary>
		/// Turns pending changes into jobs. The provider must return only changes that are not
		/// Started, and every change must be grouped. Each group then yields one job per writable
		/// endpoint other than the one that reported the changes.
		/// </summary>
		protected virtual void BuildNewJobs()
		{
			CheckStateReadOnly();
			// Group changes by endpoint and then by common ancestory
			Dictionary<string, Dictionary<PathSegmentList, StateSyncChangeGroup>> changesByEndPoints = new Dictionary<string, Dictionary<PathSegmentList, StateSyncChangeGroup>>(StringComparer.OrdinalIgnoreCase);
			// Changes are sorted by path segments before grouping, so path order decides which
			// change creates each group.
			StateSyncChange[] newChanges = StateProvider.EnumerateChanges().OrderBy(c => c.FilePathSegments).ToArray();
			foreach (StateSyncChange newChange in newChanges)
			{
				if (newChange.Status == ChangeStatus.Started)
					throw new SynchronizationException("SYN0002: Implementation of ISyncStateProvider is incorrect as it returns Started changes when requesting New ones.");

				if (!changesByEndPoints.TryGetValue(newChange.EventEndPointIdentifier, out Dictionary<PathSegmentList, StateSyncChangeGroup>? groupsByPath))
				{
					groupsByPath = new Dictionary<PathSegmentList, StateSyncChangeGroup>();
					changesByEndPoints.Add(newChange.EventEndPointIdentifier, groupsByPath);
				}

				GroupChange(newChange, groupsByPath);
			}

			int total = 0;
			foreach (KeyValuePair<string, Dictionary<PathSegmentList, StateSyncChangeGroup>> kv1 in changesByEndPoints)
			{
				foreach (KeyValuePair<PathSegmentList, StateSyncChangeGroup> kv2 in kv1.Value)
				{
					total += kv2.Value.Changes.Count;
				}
			}
			if (total != newChanges.Length)
				throw new SynchronizationException("SYN0031: Implementation of GroupChange is incorrect as some changes were not grouped" +
					" (total: " + newChanges.Length + " grouped: " + total + ").");

			int count = 0;
			// Create job state per endpoint and per group
			foreach (KeyValuePair<string, Dictionary<PathSegmentList, StateSyncChangeGroup>> kv1 in changesByEndPoints)
			{
				string identifier = kv1.Key;
				Dictionary<PathSegmentList, StateSyncChangeGroup> groupsByChange = kv1.Value;
				// With writable endpoints A, B and C and changes reported by A, each group yields
				// two jobs, one for B and one for C.
				IEnumerable<EndPointSynchronizer> destinationEndPoints = EndPoints.Where(e => (e.FileSystemWrite != null || e.FileSystemWriteAsync != null) &&
					!Conversions.EqualsIgnoreCase(e.Identifier, identifier));
				bool destinationEndPointIdentified = false;

				foreach (EndPointSynchronizer ep in destinationEndPoints)
				{
					destinationEndPointIdentified = true;

					foreach (StateSyncChangeGroup group in groupsByChange.Values)
					{
						StateSyncJob stateJob = new StateSyncJob();
						// The job is keyed by the destination identifier, which RunJobAsync uses
						// to pick the endpoint that runs it.
						stateJob.EventEndPointIdentifier = ep.Identifier;

						Log(TraceLevel.Verbose, "Creating job(" + ep.Identifier + ") Id " + stateJob.Id.ToString("N") + ".", nameof(BuildNewJobs));
						SyncContext? context = NewContext(this);
						if (context == null)
							throw new InvalidOperationException();

						bool saved = false;
						// Each job is written in one transaction: its changes are marked Started
						// and linked to it, and an exception rolls the job back. With several
						// destinations, the same change is linked to each destination's job.
						RunInStateTransaction(context, () =>
						{
							DateTime first = DateTime.MaxValue, last = DateTime.MinValue;
							foreach (StateSyncChange change in group.Changes)
							{
								StateSyncJobChange jobChange = new StateSyncJobChange();
								jobChange.JobId = stateJob.Id;
								jobChange.ChangeId = change.Id;
								change.Status = ChangeStatus.Started;
								StateProvider.SaveChange(change);
								StateProvider.SaveJobChange(jobChange);

								// The first change replaces the MaxValue/MinValue seeds, since
								// every group holds at least one change.
								if (change.EventTime < first)
									first = change.EventTime;
								if (change.EventTime > last)
									last = change.EventTime;

								Log(TraceLevel.Verbose, " Creating jobChange(" + ep.Identifier + ") on change " + change.Trace() + ".", nameof(BuildNewJobs));
							}

							stateJob.FirstEventTime = first;
							stateJob.LastEventTime = last;
							if (ep.FileSystemSynchronizationEventsSink != null)
							{
								// A false result from OnSavingJob, or an exception that SafeCall
								// records in the context and turns into false, leaves this job
								// unsaved and uncounted.
								if (!SafeCall(context, () => ep.FileSystemSynchronizationEventsSink.OnSavingJob(stateJob)))
									return;
							}

							StateProvider.SaveJob(stateJob);
							saved = true;
							count++;
						});
						// OnSavedJob runs only for saved jobs, after the transaction commits; its
						// errors go to the context.
						if (saved && ep.FileSystemSynchronizationEventsSink != null)
						{
							SafeCall(context, () => ep.FileSystemSynchronizationEventsSink.OnSavedJob(stateJob));
						}
					}
				}

				// These changes stay unstarted, so every pass groups them again, and while they
				// remain SynchronizeStates does not run.
				if (!destinationEndPointIdentified)
				{
					// Some changes couldn't be performed as no endpoints is available as destination.
					foreach (StateSyncChangeGroup group in groupsByChange.Values)
					{
						foreach (StateSyncChange change in group.Changes)
						{
							Log(TraceLevel.Warning, " Change " + change.Trace() + " from endpoint '" + identifier + "' have no target endpoint.", nameof(BuildNewJobs));
						}
					}
				}
			}

			// The count drives the idle bookkeeping that RunIdleTasks checks.
			if (count > 0)
			{
				NoJobCreatedRunCount = 0;
				LastJobCreationDate = DateTime.Now;
			}
			else
			{
				NoJobCreatedRunCount++;
			}

			Log(count == 0 ? TraceLevel.Verbose : TraceLevel.Info, count + " job(s) were created. " + _jobsRunning + " job(s) are running.", nameof(BuildNewJobs));

			// Idle tasks are tried only here, that is, on passes that followed a full grouping
			// quiet period.
			RunIdleTasks();
		}

		/// <summary>
		/// Matches ignoring case and returns null when no endpoint has the identifier.
		/// </summary>
		public EndPointSynchronizer GetEndPoint(string identifier)
		{
			if (identifier == null)
				throw new ArgumentNullException(nameof(identifier));

			return EndPoints.FirstOrDefault(ep => Conversions.EqualsIgnoreCase(ep.Identifier, identifier));
		}

		/// <summary>
		/// Allowed only while not started, with a unique identifier. Wiring order:
		/// PriorityAsSource, the file system's back-reference, the event sink, registration with
		/// the provider, then the list.
		/// </summary>
		public virtual EndPointSynchronizer AddEndPoint(string identifier, ISyncFileSystem fileSystem, EndPointSynchronizerOptions? options = null)
		{
			if (identifier == null)
				throw new ArgumentNullException(nameof(identifier));
			if (fileSystem == null)
				throw new ArgumentNullException(nameof(fileSystem));
			if (IsStarted)
				throw new SynchronizationException("SYN0008: Cannot add EndPoint when synchronizer is started.");

			CheckDisposed();

			if (_endPoints.Any(e => Conversions.EqualsIgnoreCase(e.Identifier, identifier, false)))
				throw new ArgumentException(null, nameof(identifier));

			EndPointSynchronizer? endpoint = NewEndPointSynchronizer(identifier, fileSystem, options);
			if (endpoint == null)
				throw new InvalidOperationException();

			// The first endpoint gets 0, the second 1, and so on.
			endpoint.PriorityAsSource = _endPoints.Count;
			fileSystem.EndPointSynchronizer = endpoint;
			endpoint._eventSink = NewEventSink(endpoint);
			if (endpoint._eventSink == null)
				throw new InvalidOperationException();

			StateProvider.AddEndPoint(endpoint, options);

			_endPoints.Add(endpoint);

			foreach (SyncFileSystemCapability capability in Enum.GetValues(typeof(SyncFileSystemCapability)))
				Log(TraceLevel.Verbose, "EndPoint '" + identifier + "' HasCapability(" + capability.ToString() + "): " + fileSystem.HasCapability(capability), nameof(AddEndPoint));

			return endpoint;
		}

		/// <summary>
		/// Returns false for an unknown identifier; otherwise it detaches the sink, unregisters the
		/// endpoint from the provider and removes it from the list.
		/// </summary>
		public virtual bool RemoveEndPoint(string identifier, EndPointSynchronizerOptions? options = null)
		{
			if (identifier == null)
				throw new ArgumentNullException(nameof(identifier));
			if (IsStarted)
				throw new SynchronizationException("SYN0009: Cannot remove EndPoint when synchronizer is started.");

			CheckDisposed();

			EndPointSynchronizer? endPoint = _endPoints.FirstOrDefault(e => Conversions.EqualsIgnoreCase(e.Identifier, identifier, false));
			if (endPoint == null)
				return false;

			endPoint._eventSink = null;
			StateProvider.RemoveEndPoint(endPoint, options);
			return _endPoints.Remove(endPoint);
		}

		/// <summary>
		/// Makes sure the parent folder of a job change will be created before it. It returns true
		/// with a job when an existing job already creates the parent, and true with null for
		/// top-level changes or once a Created change for the parent is pending on a source. It
		/// returns false when no source exists or no change could be made.
		/// </summary>
		protected internal virtual bool EnsureParentCreationJob(SyncJobChange jobChange, out SyncJob? job)
		{
			if (jobChange == null)
				throw new ArgumentNullException(nameof(jobChange));

			PathSegmentList? parent = jobChange.Change.FilePathSegments.Parent;
			if (parent == null)
			{
				job = null;
				return true;
			}

			bool containsParentCreate(SyncJob sjob)
			{
				// Matches only a Created change for exactly the parent path.
				return sjob.Changes.Any(c => c.Change.EventType == SyncFileSystemEventType.Created && c.Change.FilePathSegments == parent);
			}

			SyncJob? containerJob = jobChange.Job;
			if (containsParentCreate(containerJob))
			{
				job = containerJob;
				return true;
			}

			// Other jobs of the destination are searched next, and the first one creating the
			// parent is returned.
			foreach (StateSyncJob sjobState in jobChange.DestinationSynchronizer.EnumerateJobs().ToArray())
			{
				SyncJob sjob = new SyncJob(jobChange.DestinationSynchronizer, sjobState);
				if (containsParentCreate(sjob))
				{
					job = sjob;
					return true;
				}
			}

			SyncEntrySource? source = GetSources(parent.ToString())
				.Where(s => s.Synchronizer != jobChange.DestinationSynchronizer)
				.FirstOrDefault();
			if (source == null)
			{
				// With a maximum of 3, the count rises 1, 2, 3, 4 on failures, and the fifth
				// failure sees 4 > 3, deletes the change and resets the count to 0.
				if (containerJob.State.ErrorCount > jobChange.DestinationSynchronizer.JobMaximumErrorCount)
				{
					Log(TraceLevel.Warning, "Cannot find suitable source for path '" + parent + "' for change " + jobChange.Trace() + ". Job " + containerJob.Trace() +
						" has too many errors:" + containerJob.State.ErrorCount + " max:" + jobChange.DestinationSynchronizer.JobMaximumErrorCount + ". Deleting change.", nameof(EnsureParentCreationJob));

					StateProvider.DeleteChanges(jobChange.Change.Id);
					containerJob.State.ErrorCount = 0;
					containerJob.State.LastErrorTime = DateTime.MinValue;
				}
				else
				{
					containerJob.State.ErrorCount++;
					containerJob.State.LastErrorTime = DateTime.Now;
					Log(TraceLevel.Warning, "Cannot find suitable source for path '" + parent + "' for change " + jobChange.Trace() + ". Cumulated error count:" + containerJob.State.ErrorCount + ". Maximum error count:" + jobChange.DestinationSynchronizer.JobMaximumErrorCount + ".", nameof(EnsureParentCreationJob));
				}

				// Both branches save the job state and raise StateChanged before returning false.
				StateProvider.SaveJob(containerJob.State);
				OnJobChanged(new SyncJobChangedEventArgs(SyncJobChangedEventType.StateChanged, containerJob));

				job = null;
				return false;
			}

			// Reuses a pending Created change from the same source identifier (exact match) with
			// the same entry id, parent id and path ignoring case; otherwise one is added. Either
			// way the job is null, and the parent is created by a later job.
			StateSyncChange? change = StateProvider.EnumerateChanges().FirstOrDefault(c => c.EventEndPointIdentifier == source.Synchronizer.Identifier &&
				c.EventType == SyncFileSystemEventType.Created && c.EntryId == source.Entry.Id && c.ParentEntryId == source.Entry.ParentId &&
				Conversions.EqualsIgnoreCase(c.FilePath, parent.FullPath));
			if (change == null)
			{
				change = source.Synchronizer.AddSyncChange(SyncFileSystemEventType.Created, source.Entry, filePath: parent.FullPath);
				if (change == null)
				{
					Log(TraceLevel.Warning, "Cannot create a change for path '" + parent + "' into source synchronizer '" + source.Synchronizer + "'.", nameof(EnsureParentCreationJob));
					job = null;
					return false;
				}

				Log(TraceLevel.Info, "Change for parent '" + parent + "' creation for job change " + jobChange.Trace() + " was not found. Created change '" + change.Id + "'.", nameof(EnsureParentCreationJob));
			}

			job = null;
			return true;
		}

		#endregion

		protected void CheckDisposed()
		{
			if (_disposedValue)
				throw new ObjectDisposedException(GetType().Name);
		}

		/// <summary>
		/// Every state-changing entry point calls this first; the read-only flag also makes the
		/// default provider open its store read-only.
		/// </summary>
		protected internal void CheckStateReadOnly()
		{
			if (IsStateReadOnly)
				throw new SynchronizationException("SYN0030: This operation cannot be completed as the state was opened as read-only.");
		}

		#region IDisposable

		/// <summary>
		/// After stopping, this releases the content mover, two of the wait handles and every
		/// endpoint, and disposes the provider only if it was created here. From the finalizer it
		/// only marks the object disposed.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposedValue)
			{
				if (disposing)
				{
					// Gives the job loop up to CompletionOnDisposeWaitTimeout ms to finish before
					// resources are released. A read-only state never starts, so it is not stopped.
					if (!IsStateReadOnly)
						Stop(CompletionOnDisposeWaitTimeout);

					ContentMover?.Dispose();

					_stop?.Dispose();
					_runJobs?.Dispose();
					foreach (EndPointSynchronizer ep in _endPoints)
						ep.Dispose();

					if (_disposeStateProvider && StateProvider is IDisposable disposeState)
						disposeState.Dispose();
				}

				_disposedValue = true;
			}
		}

		~MultiPointSynchronizer() => Dispose(false);

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		#region Sink and capabilities

		/// <summary>
		/// A provider implementing ISyncStateProvider2 answers for itself; otherwise idle means no
		/// stored jobs and no pending changes.
		/// </summary>
		public virtual bool IsStateProviderIdle()
		{
			if (StateProvider is ISyncStateProvider2 stateProvider2)
				return stateProvider2.IsIdle();

			if (StateProvider.EnumerateJobs().Any())
				return false;

			if (StateProvider.EnumerateChanges().Any())
				return false;

			return true;
		}

		#region Capabilities

		/// <summary>
		/// Runs each idle task whose conditions hold: the provider is idle, enough job-less passes
		/// have happened, and either running jobs are allowed or none are running.
		/// </summary>
		private void RunIdleTasks()
		{
			foreach (KeyValuePair<string, IdleTaskOptions> taskKv in _idleTasks)
			{
				// Idleness is checked again for each task, so a task that queues changes keeps
				// later tasks waiting.
				if (IsStateProviderIdle() && NoJobCreatedRunCount >= taskKv.Value.MinZeroJobCreatedRunCount)
				{
					if (taskKv.Value.AllowJobsRunning || JobsRunning == 0)
					{
						// TryRemove means a task runs once even if another caller removed it
						// first; ConcurrentDictionary allows removal while it is being enumerated.
						if (_idleTasks.TryRemove(taskKv.Key, out IdleTaskOptions task))
						{
							try
							{
								task._action.Invoke();
							}
							catch (Exception ex)
							{
								Log(TraceLevel.Warning, "Error occurred executing idle task '" + taskKv.Key + "': " + ex, nameof(RunIdleTasks));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// A null key gets a fresh GUID key; an existing key replaces its pending task. The options
		/// object itself is stored and its _action overwritten, so one instance passed under two
		/// keys holds the later action for both.
		/// </summary>
		public virtual void RunWhenIdle(Action action, string? key, IdleTaskOptions? options = null)
		{
			if (action == null)
				throw new ArgumentNullException(nameof(action));

			options ??= new IdleTaskOptions() { };
			key ??= Guid.NewGuid().ToString("N");
			options._action = action;
			_idleTasks[key] = options;
		}

		/// <summary>
		/// Runs the action inside a named provider transaction, by default the context id as 32 hex
		/// digits. It commits on success and rolls back and rethrows on any exception.
		/// </summary>
		internal virtual void RunInStateTransaction(SyncContext context, Action action, string? name = null)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));
			if (action == null)
				throw new ArgumentNullException(nameof(action));

			name ??= context.Id.ToString("N");
			StateProvider.BeginTransaction(name);
			try
			{
				action();

				StateProvider.CommitTransaction(name);
			}
			catch
			{
				StateProvider.RollbackTransaction(name);
				throw;
			}
		}

		internal virtual T RunInStateTransaction<T>(SyncContext context, Func<T> func, string? name = null)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));
			if (func == null)
				throw new ArgumentNullException(nameof(func));

			name ??= context.Id.ToString("N");
			StateProvider.BeginTransaction(name);
			try
			{
				T result = func();

				StateProvider.CommitTransaction(name);
				return result;
			}
			catch
			{
				StateProvider.RollbackTransaction(name);
				throw;
			}
		}

		#endregion

		#region Overridables

		/// <summary>
		/// Returns read and write sharing whatever the arguments.
		/// </summary>
		protected internal virtual FileShare GetFileOpenShare(EndPointSynchronizer endPointSynchronizer, SyncJobChange change, string path, FileMode mode, FileAccess acces)
		{
			return FileShare.Read | FileShare.Write;
		}

		public virtual DateTime NormalizeDateTime(DateTimeOffset dateTimeOffset)
		{
			return NormalizeDateTime(dateTimeOffset.LocalDateTime);
		}

		/// <summary>
		/// Truncates to whole seconds and keeps Kind: 10:15:30.789 becomes 10:15:30. The
		/// DateTimeOffset overload converts to local time first, so its result is local.
		/// </summary>
		public virtual DateTime NormalizeDateTime(DateTime dateTime)
		{
			return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Kind);
		}

		public virtual SyncContext NewContext(object? invoker = null, IDictionary<string, object?>? invokerProperties = null, IProgressSink? progressSink = null)
		{
			return new SyncContext(this, invoker, invokerProperties, progressSink);
		}

		protected virtual EndPointSynchronizer NewEndPointSynchronizer(string identifier, ISyncFileSystem fileSystem, EndPointSynchronizerOptions? options = null)
		{
			return new EndPointSynchronizer(this, identifier, fileSystem, options);
		}

		protected virtual ISyncEventsSink NewEventSink(EndPointSynchronizer synchronizer)
		{
			return new SyncEventsSink(this, synchronizer);
		}

		protected virtual ContentMover NewContentMover()
		{
			return new ContentMover(this);
		}

		/// <summary>
		/// Valid means non-blank Id, ParentId and Name, with Name at most 255 characters.
		/// </summary>
		public virtual bool IsValidEntry(StateSyncEntry entry)
		{
			if (entry == null ||
				String.IsNullOrWhiteSpace(entry.Id) ||
				String.IsNullOrWhiteSpace(entry.ParentId) ||
				String.IsNullOrWhiteSpace(entry.Name) ||
				entry.Name.Length > 255)
				return false;

			return true;
		}

		/// <summary>
		/// Builds the SQLite-backed provider for this identifier with the given properties.
		/// </summary>
		public static ISyncStateProvider GetDefaultSyncStateProvider(string multiPointIdentifier, IDictionary<string, object?>? properties = null)
		{
			return new SQLiteStateProvider(multiPointIdentifier, properties);
		}

		#endregion

		/// <summary>
		/// Records any exception in the context under the caller's name instead of letting it
		/// propagate; the Func overloads then return default.
		/// </summary>
		internal static void SafeCall(SyncContext context, Action action, [CallerMemberName] string? methodName = null)
		{
			try
			{
				action();
			}
			catch (Exception ex)
			{
				context.AddError(ex, methodName);
			}
		}

		/// <summary>
		/// The task is created by the caller before this runs, so only failures observed while
		/// awaiting it are recorded.
		/// </summary>
		internal static async Task SafeCallAsync(SyncContext context, Task action, [CallerMemberName] string? methodName = null)
		{
			try
			{
				await action.ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				context.AddError(ex, methodName);
			}
		}

		internal static T? SafeCall<T>(SyncContext context, Func<T> func, [CallerMemberName] string? methodName = null)
		{
			try
			{
				return func();
			}
			catch (Exception ex)
			{
				context.AddError(ex, methodName);
				return default;
			}
		}

		internal static async Task<T?> SafeCallAsync<T>(SyncContext context, Task<T> func, [CallerMemberName] string? methodName = null)
		{
			try
			{
				return await func.ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				context.AddError(ex, methodName);
				return default;
			}
		}

		/// <summary>
		/// Adapts the overridable entry comparison for the OrderByDescending calls in
		/// SynchronizeStates.
		/// </summary>
		private class PathDiffComparer : IComparer<EndPointEntry>
		{
			private readonly MultiPointSynchronizer _mps;

			public PathDiffComparer(MultiPointSynchronizer mps)
			{
				_mps = mps;
			}

			public int Compare(EndPointEntry x, EndPointEntry y)
			{
				return _mps.CompareEntriesForStateSynchronization(x.Entry, y.Entry);
			}
		}

		private class PathDiff
		{
			public HashSet<EndPointEntry> Entries;

			public PathDiff()
			{
				Entries = new HashSet<EndPointEntry>();
			}
		}

		/// <summary>
		/// Pairs an endpoint with one of its state entries; equality looks only at the
		/// synchronizer.
		/// </summary>
		private class EndPointEntry : IEquatable<EndPointEntry>
		{
			public EndPointSynchronizer Synchronizer = null!;
			public StateEntry Entry = null!;

			public bool Equals(EndPointEntry? other)
			{
				return other != null && Synchronizer == other.Synchronizer;
			}

			public override string ToString()
			{
				return Synchronizer + " " + Entry;
			}
		}

		/// <summary>
		/// Receives changes from one endpoint and saves them into the shared state.
		/// </summary>
		protected class SyncEventsSink : ISyncEventsSink
		{
			public SyncEventsSink(MultiPointSynchronizer multiPointSynchronizer, EndPointSynchronizer synchronizer)
			{
				if (multiPointSynchronizer == null)
					throw new ArgumentNullException(nameof(multiPointSynchronizer));
				if (synchronizer == null)
					throw new ArgumentNullException(nameof(synchronizer));

				MultiPointSynchronizer = multiPointSynchronizer;
				Synchronizer = synchronizer;
			}

			public MultiPointSynchronizer MultiPointSynchronizer { get; }

			public EndPointSynchronizer Synchronizer { get; }

			/// <summary>
			/// Requires a file path, an endpoint identifier, a set event time and a nonzero event
			/// type.
			/// </summary>
			public virtual bool IsValidChange(StateSyncChange change)
			{
				if (change == null ||
					String.IsNullOrWhiteSpace(change.FilePath) ||
					String.IsNullOrWhiteSpace(change.EventEndPointIdentifier) ||
					change.EventTime == DateTime.MinValue ||
					change.EventType == 0)
					return false;

				return true;
			}

			public virtual void OnChange(StateSyncChange change)
			{
				if (change == null)
					throw new ArgumentNullException(nameof(change));

				// The identifier is stamped before validation, so each saved change is attributed
				// to this sink's endpoint.
				change.EventEndPointIdentifier = Synchronizer.Identifier;
				if (!IsValidChange(change))
					throw new ArgumentException(null, nameof(change));

				MultiPointSynchronizer.StateProvider.SaveChange(change);
				// Updating this delays job building until EventsGroupingTimeout passes with no new
				// change.
				MultiPointSynchronizer._lastChangeTime = DateTime.Now;
			}
		}

		/// <summary>
		/// Filters provider messages by level and prefixes each with the current thread's name or
		/// managed id.
		/// </summary>
		private class StateLogger : ILogger
		{
			public TraceLevel _level;
			public ILogger _logger = null!;

			public void Log(TraceLevel level, object? value, [CallerMemberName] string? methodName = null)
			{
				// TraceLevel values rise with verbosity (Off 0 up to Verbose 4), so a level of
				// Warning passes Error and Warning and drops Info and Verbose.
				if (level > _level)
					return;

				string id = Thread.CurrentThread.Name.Nullify() ?? Thread.CurrentThread.ManagedThreadId.ToString();
				_logger.Log(level, "StateProvider(" + id + "):" + value, methodName);
			}
		}

		#endregion
	}
}
