/*
 * Captures the callback activity of a virtual drive into an in-memory list while recording is on,
 * and saves or loads that list as JSON. Two paths feed the list. Log stores a before-only copy at
 * once. StartEvent builds a pending event before a callback runs, and EndEvent then adds the after
 * copy and duration and appends it. All list changes and the export go through one lock, and all
 * times come from a stopwatch that StartRecording restarts, so events are kept only after
 * StartRecording has been called.
 */
using System.Diagnostics;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

using callback.OBSARIOConnect;

namespace DriveV4.Core;

public class DriveEventLogger
{
	/// <summary>
	/// Restarted by StartRecording, so every Ticks value is relative to the start of the current
	/// recording, in Stopwatch units (Stopwatch.Frequency per second).
	/// </summary>
	readonly Stopwatch _stopwatch = new Stopwatch();
	/// <summary>
	/// Guards Events against concurrent callbacks appending and against ExportJson reading it
	/// mid-change.
	/// </summary>
	readonly object _eventsLock = new object();
	/// <summary>
	/// Cleared by StartRecording but left intact by StopRecording, so it can still be exported
	/// after stopping.
	/// </summary>
	public List<DriveEvent> Events { get; set; } = new List<DriveEvent>();
	/// <summary>
	/// Checked first by every logging method; while it is false they record nothing, and StartEvent
	/// returns null.
	/// </summary>
	public bool Recording { get; private set; }

	public void StartRecording()
	{
		// The list is cleared before Recording is set, so the new session starts empty.
		lock (this._eventsLock)
		{
			this.Events.Clear();
		}
		this.Recording = true;
		// Restart zeroes the stopwatch and starts it, so the first event's Ticks is near zero.
		this._stopwatch.Restart();
	}

	public void StopRecording()
	{
		this.Recording = false;
		// A pending event from StartEvent that reaches EndEvent after this point is dropped,
		// because EndEvent checks Recording first.
		this._stopwatch.Stop();
	}

	/// <summary>
	/// Appends an event holding only Before, stamped with the current time. Null or an unlisted
	/// argument type throws NotSupportedException, because no type pattern matches null.
	/// </summary>
	public void Log(ProcessInfo processInfo, object before)
	{
		if (this.Recording == false)
		{
			return;
		}
		// The lock covers the whole switch, and the lock statement releases it on the early
		// returns below.
		lock (this._eventsLock)
		switch (before)
		{
			case OBSARIOCreateFileEventArgs b:
				// Operations on the drive root path, a single backslash, are skipped. Every file
				// case repeats this check, but the two directory enumeration cases do not.
				if (b.FileName == @"\")
				{
					return;
				};
				// Ticks is read while the lock is held, so Log entries enter the list in time
				// order.
				this.Events.Add(new DriveEvent<OBSARIOCreateFileEventArgsParameters>
				{
					Ticks = this._stopwatch.ElapsedTicks,
					ProcessInfo = processInfo,
					Before = new OBSARIOCreateFileEventArgsParameters(b)
				});
				break;
			case OBSARIOOpenFileEventArgs b:
				if (b.FileName == @"\")
				{
					return;
				};
				this.Events.Add(new DriveEvent<OBSARIOOpenFileEventArgsParameters>
				{
					Ticks = this._stopwatch.ElapsedTicks,
					ProcessInfo = processInfo,
					Before = new OBSARIOOpenFileEventArgsParameters(b)
				});
				break;
			case OBSARIOCloseFileEventArgs b:
				if (b.FileName == @"\")
				{
					return;
				};
				this.Events.Add(new DriveEvent<OBSARIOCloseFileEventArgsParameters>
				{
					Ticks = this._stopwatch.ElapsedTicks,
					ProcessInfo = processInfo,
					Before = new OBSARIOCloseFileEventArgsParameters(b)
				});
				break;
			case OBSARIOGetFileInfoEventArgs b:
				if (b.FileName == @"\")
				{
					return;
				};
				this.Events.Add(new DriveEvent<OBSARIOGetFileInfoEventArgsParameters>
				{
					Ticks = this._stopwatch.ElapsedTicks,
					ProcessInfo = processInfo,
					Before = new OBSARIOGetFileInfoEventArgsParameters(b)
				});
				break;
			case OBSARIOSetAllocationSizeEventArgs b:
				if (b.FileName == @"\")
				{
					return;
				};
				this.Events.Add(new DriveEvent<OBSARIOSetAllocationSizeEventArgsParameters>
				{
					Ticks = this._stopwatch.ElapsedTicks,
					ProcessInfo = processInfo,
					Before = new OBSARIOSetAllocationSizeEventArgsParameters(b)
				});
				break;
			case OBSARIOSetFileSizeEventArgs b:
				if (b.FileName == @"\")
				{
					return;
				};
				this.Events.Add(new DriveEvent<OBSARIOSetFileSizeEventArgsParameters>
				{
					Ticks = this._stopwatch.ElapsedTicks,
					ProcessInfo = processInfo,
					Before = new OBSARIOSetFileSizeEventArgsParameters(b)
				});
				break;
			case OBSARIOSetFileAttributesEventArgs b:
				if (b.FileName == @"\")
				{
					return;
				};
				this.Events.Add(new DriveEvent<OBSARIOSetFileAttributesEventArgsParameters>
				{
					Ticks = this._stopwatch.ElapsedTicks,
					ProcessInfo = processInfo,
					Before = new OBSARIOSetFileAttributesEventArgsParameters(b)
				});
				break;
			case OBSARIODeleteFileEventArgs b:
				if (b.FileName == @"\")
				{
					return;
				};
				this.Events.Add(new DriveEvent<OBSARIODeleteFileEventArgsParameters>
				{
					Ticks = this._stopwatch.ElapsedTicks,
					ProcessInfo = processInfo,
					Before = new OBSARIODeleteFileEventArgsParameters(b)
				});
				break;
			case OBSARIORenameOrMoveFileEventArgs b:
				if (b.FileName == @"\")
				{
					return;
				};
				this.Events.Add(new DriveEvent<OBSARIORenameOrMoveFileEventArgsParameters>
				{
					Ticks = this._stopwatch.ElapsedTicks,
					ProcessInfo = processInfo,
					Before = new OBSARIORenameOrMoveFileEventArgsParameters(b)
				});
				break;
			case OBSARIOReadFileEventArgs b:
				if (b.FileName == @"\")
				{
					return;
				};
				this.Events.Add(new DriveEvent<OBSARIOReadFileEventArgsParameters>
				{
					Ticks = this._stopwatch.ElapsedTicks,
					ProcessInfo = processInfo,
					Before = new OBSARIOReadFileEventArgsParameters(b)
				});
				break;
			case OBSARIOWriteFileEventArgs b:
				if (b.FileName == @"\")
				{
					return;
				};
				this.Events.Add(new DriveEvent<OBSARIOWriteFileEventArgsParameters>
				{
					Ticks = this._stopwatch.ElapsedTicks,
					ProcessInfo = processInfo,
					Before = new OBSARIOWriteFileEventArgsParameters(b)
				});
				break;
			case OBSARIOCanFileBeDeletedEventArgs b:
				if (b.FileName == @"\")
				{
					return;
				};
				this.Events.Add(new DriveEvent<OBSARIOCanFileBeDeletedEventArgsParameters>
				{
					Ticks = this._stopwatch.ElapsedTicks,
					ProcessInfo = processInfo,
					Before = new OBSARIOCanFileBeDeletedEventArgsParameters(b)
				});
				break;
			// Directory enumeration is recorded whatever its path, including the root.
			case OBSARIOEnumerateDirectoryEventArgs b:
				this.Events.Add(new DriveEvent<OBSARIOEnumerateDirectoryEventArgsParameters>
				{
					Ticks = this._stopwatch.ElapsedTicks,
					ProcessInfo = processInfo,
					Before = new OBSARIOEnumerateDirectoryEventArgsParameters(b)
				});
				break;
			case OBSARIOCloseDirectoryEnumerationEventArgs b:
				this.Events.Add(new DriveEvent<OBSARIOCloseDirectoryEnumerationEventArgsParameters>
				{
					Ticks = this._stopwatch.ElapsedTicks,
					ProcessInfo = processInfo,
					Before = new OBSARIOCloseDirectoryEnumerationEventArgsParameters(b)
				});
				break;
			default:
				// The exception propagates to whichever callback called Log.
				throw new NotSupportedException();
		}
	}

		/// <summary>
		/// Builds a pending event with the current start time and a Before copy, but does not add
		/// it to the list, so no lock is taken. Returns null when not recording or for the root
		/// path. EndEvent treats null as nothing to record, so callers can pass the result straight
		/// through.
		/// </summary>
		public DriveEvent StartEvent(ProcessInfo processInfo, object before)
	{
		if (this.Recording == false)
		{
			return null;
		}
		switch (before)
		{
			case OBSARIOCreateFileEventArgs b:
				// Example: FileName "\" yields null, while "\a.txt" yields an event whose Before
				// copies the arguments.
				return b.FileName == @"\" ? null : new DriveEvent<OBSARIOCreateFileEventArgsParameters>
				{
					Ticks = this._stopwatch.ElapsedTicks,
					ProcessInfo = processInfo,
					Before = new OBSARIOCreateFileEventArgsParameters(b)
				};
			case OBSARIOOpenFileEventArgs b:
				return b.FileName == @"\" ? null : new DriveEvent<OBSARIOOpenFileEventArgsParameters>
				{
					Ticks = this._stopwatch.ElapsedTicks,
					ProcessInfo = processInfo,
					Before = new OBSARIOOpenFileEventArgsParameters(b)
				};
			case OBSARIOCloseFileEventArgs b:
				return b.FileName == @"\" ? null : new DriveEvent<OBSARIOCloseFileEventArgsParameters>
				{
					Ticks = this._stopwatch.ElapsedTicks,
					ProcessInfo = processInfo,
					Before = new OBSARIOCloseFileEventArgsParameters(b)
				};
			case OBSARIOGetFileInfoEventArgs b:
				return b.FileName == @"\" ? null : new DriveEvent<OBSARIOGetFileInfoEventArgsParameters>
				{
					Ticks = this._stopwatch.ElapsedTicks,
					ProcessInfo = processInfo,
					Before = new OBSARIOGetFileInfoEventArgsParameters(b)
				};
			case OBSARIOSetAllocationSizeEventArgs b:
				return b.FileName == @"\" ? null : new DriveEvent<OBSARIOSetAllocationSizeEventArgsParameters>
				{
					Ticks = this._stopwatch.ElapsedTicks,
					ProcessInfo = processInfo,
					Before = new OBSARIOSetAllocationSizeEventArgsParameters(b)
				};
			case OBSARIOSetFileSizeEventArgs b:
				return b.FileName == @"\" ? null : new DriveEvent<OBSARIOSetFileSizeEventArgsParameters>
				{
					Ticks = this._stopwatch.ElapsedTicks,
					ProcessInfo = processInfo,
					Before = new OBSARIOSetFileSizeEventArgsParameters(b)
				};
			case OBSARIOSetFileAttributesEventArgs b:
				return b.FileName == @"\" ? null : new DriveEvent<OBSARIOSetFileAttributesEventArgsParameters>
				{
					Ticks = this._stopwatch.ElapsedTicks,
					ProcessInfo = processInfo,
					Before = new OBSARIOSetFileAttributesEventArgsParameters(b)
				};
			case OBSARIODeleteFileEventArgs b:
				return b.FileName == @"\" ? null : new DriveEvent<OBSARIODeleteFileEventArgsParameters>
				{
					Ticks = this._stopwatch.ElapsedTicks,
					ProcessInfo = processInfo,
					Before = new OBSARIODeleteFileEventArgsParameters(b)
				};
			case OBSARIORenameOrMoveFileEventArgs b:
				return b.FileName == @"\" ? null : new DriveEvent<OBSARIORenameOrMoveFileEventArgsParameters>
				{
					Ticks = this._stopwatch.ElapsedTicks,
					ProcessInfo = processInfo,
					Before = new OBSARIORenameOrMoveFileEventArgsParameters(b)
				};
			case OBSARIOReadFileEventArgs b:
				return b.FileName == @"\" ? null : new DriveEvent<OBSARIOReadFileEventArgsParameters>
				{
					Ticks = this._stopwatch.ElapsedTicks,
					ProcessInfo = processInfo,
					Before = new OBSARIOReadFileEventArgsParameters(b)
				};
			case OBSARIOWriteFileEventArgs b:
				return b.FileName == @"\" ? null : new DriveEvent<OBSARIOWriteFileEventArgsParameters>
				{
					Ticks = this._stopwatch.ElapsedTicks,
					ProcessInfo = processInfo,
					Before = new OBSARIOWriteFileEventArgsParameters(b)
				};
			case OBSARIOCanFileBeDeletedEventArgs b:
				return b.FileName == @"\" ? null : new DriveEvent<OBSARIOCanFileBeDeletedEventArgsParameters>
				{
					Ticks = this._stopwatch.ElapsedTicks,
					ProcessInfo = processInfo,
					Before = new OBSARIOCanFileBeDeletedEventArgsParameters(b)
				};
			// As in Log, enumeration events are never filtered by name.
			case OBSARIOEnumerateDirectoryEventArgs b:
				return new DriveEvent<OBSARIOEnumerateDirectoryEventArgsParameters>
				{
					Ticks = this._stopwatch.ElapsedTicks,
					ProcessInfo = processInfo,
					Before = new OBSARIOEnumerateDirectoryEventArgsParameters(b)
				};
			case OBSARIOCloseDirectoryEnumerationEventArgs b:
				return new DriveEvent<OBSARIOCloseDirectoryEnumerationEventArgsParameters>
				{
					Ticks = this._stopwatch.ElapsedTicks,
					ProcessInfo = processInfo,
					Before = new OBSARIOCloseDirectoryEnumerationEventArgsParameters(b)
				};
			default:
				throw new NotSupportedException();
		}
	}

	/// <summary>
	/// Completes an event from StartEvent: copies the after arguments, sets ElapsedTicks, and
	/// appends the event under the lock. after must be the same argument type that was given to
	/// StartEvent, or the parameters constructor throws. The list follows completion order, so
	/// overlapping events may appear out of Ticks order.
	/// </summary>
	public void EndEvent(DriveEvent before, object after)
	{
		// Null arrives when StartEvent skipped the event. A stop between the two calls also
		// discards it.
		if (this.Recording == false || before == null)
		{
			return;
		}
		lock (this._eventsLock)
		switch (before)
		{
			case DriveEvent<OBSARIOCreateFileEventArgsParameters> b:
				b.After = new OBSARIOCreateFileEventArgsParameters(after);
				// Example: an event started at Ticks 12000 and ended at 12450 gives ElapsedTicks
				// 450, which is 45 microseconds if Stopwatch.Frequency is 10,000,000.
				b.ElapsedTicks = (this._stopwatch.ElapsedTicks - b.Ticks);
				this.Events.Add(b);
				break;
			case DriveEvent<OBSARIOOpenFileEventArgsParameters> b:
				b.After = new OBSARIOOpenFileEventArgsParameters(after);
				b.ElapsedTicks = (this._stopwatch.ElapsedTicks - b.Ticks);
				this.Events.Add(b);
				break;
			case DriveEvent<OBSARIOCloseFileEventArgsParameters> b:
				b.After = new OBSARIOCloseFileEventArgsParameters(after);
				b.ElapsedTicks = (this._stopwatch.ElapsedTicks - b.Ticks);
				this.Events.Add(b);
				break;
			case DriveEvent<OBSARIOGetFileInfoEventArgsParameters> b:
				b.After = new OBSARIOGetFileInfoEventArgsParameters(after);
				b.ElapsedTicks = (this._stopwatch.ElapsedTicks - b.Ticks);
				this.Events.Add(b);
				break;
			case DriveEvent<OBSARIOSetAllocationSizeEventArgsParameters> b:
				b.After = new OBSARIOSetAllocationSizeEventArgsParameters(after);
				b.ElapsedTicks = (this._stopwatch.ElapsedTicks - b.Ticks);
				this.Events.Add(b);
				break;
			case DriveEvent<OBSARIOSetFileSizeEventArgsParameters> b:
				b.After = new OBSARIOSetFileSizeEventArgsParameters(after);
				b.ElapsedTicks = (this._stopwatch.ElapsedTicks - b.Ticks);
				this.Events.Add(b);
				break;
			case DriveEvent<OBSARIOSetFileAttributesEventArgsParameters> b:
				b.After = new OBSARIOSetFileAttributesEventArgsParameters(after);
				b.ElapsedTicks = (this._stopwatch.ElapsedTicks - b.Ticks);
				this.Events.Add(b);
				break;
			case DriveEvent<OBSARIODeleteFileEventArgsParameters> b:
				b.After = new OBSARIODeleteFileEventArgsParameters(after);
				b.ElapsedTicks = (this._stopwatch.ElapsedTicks - b.Ticks);
				this.Events.Add(b);
				break;
			case DriveEvent<OBSARIORenameOrMoveFileEventArgsParameters> b:
				b.After = new OBSARIORenameOrMoveFileEventArgsParameters(after);
				b.ElapsedTicks = (this._stopwatch.ElapsedTicks - b.Ticks);
				this.Events.Add(b);
				break;
			case DriveEvent<OBSARIOReadFileEventArgsParameters> b:
				b.After = new OBSARIOReadFileEventArgsParameters(after);
				b.ElapsedTicks = (this._stopwatch.ElapsedTicks - b.Ticks);
				this.Events.Add(b);
				break;
			case DriveEvent<OBSARIOWriteFileEventArgsParameters> b:
				b.After = new OBSARIOWriteFileEventArgsParameters(after);
				b.ElapsedTicks = (this._stopwatch.ElapsedTicks - b.Ticks);
				this.Events.Add(b);
				break;
			case DriveEvent<OBSARIOCanFileBeDeletedEventArgsParameters> b:
				b.After = new OBSARIOCanFileBeDeletedEventArgsParameters(after);
				b.ElapsedTicks = (this._stopwatch.ElapsedTicks - b.Ticks);
				this.Events.Add(b);
				break;
			case DriveEvent<OBSARIOEnumerateDirectoryEventArgsParameters> b:
				b.After = new OBSARIOEnumerateDirectoryEventArgsParameters(after);
				b.ElapsedTicks = (this._stopwatch.ElapsedTicks - b.Ticks);
				this.Events.Add(b);
				break;
			case DriveEvent<OBSARIOCloseDirectoryEnumerationEventArgsParameters> b:
				b.After = new OBSARIOCloseDirectoryEnumerationEventArgsParameters(after);
				b.ElapsedTicks = (this._stopwatch.ElapsedTicks - b.Ticks);
				this.Events.Add(b);
				break;
			default:
				// Events built by StartEvent always match a case above.
				throw new NotSupportedException();
		}
	}

	/// <summary>
	/// Writes the whole list as indented JSON. Null properties are left out, enums are written by
	/// name, IntPtr values are written as plain numbers, and non-ASCII characters are not escaped.
	/// </summary>
	public void ExportJson(string path)
	{
		var options = new JsonSerializerOptions
		{
			WriteIndented = true,
			DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
			Converters =
			{
				new IntPtrJsonConverter(),
				new JsonStringEnumConverter()
			}
		};
		string json;
		// Serializing under the lock gives a consistent snapshot, and the file is written after
		// the lock is released so disk I/O does not stall logging callbacks.
		lock (this._eventsLock)
		{
			json = JsonSerializer.Serialize(this.Events, options);
		}
		File.WriteAllText(path, json);
	}

	/// <summary>
	/// Reads a saved file into a new list and leaves Events unchanged. It registers the same
	/// converters so that values written by ExportJson read back, and a JSON literal null gives an
	/// empty list.
	/// </summary>
	public List<DriveEvent> ImportJson(string path)
	{
		var json = File.ReadAllText(path);
		var options = new JsonSerializerOptions();
		options.Converters.Add(new IntPtrJsonConverter());
		options.Converters.Add(new JsonStringEnumConverter());
		return JsonSerializer.Deserialize<List<DriveEvent>>(json, options) ?? new List<DriveEvent>();
	}
}
