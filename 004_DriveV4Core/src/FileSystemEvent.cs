namespace DriveV4.Core;

/// <summary>
/// Represents a file system event message.
/// </summary>
/// <param name="EventType">The type of the event.</param>
/// <param name="Parameters">The parameters associated with the event. Parameter count and meaning depend on <see cref="EventType"/></param>
public record FileSystemEvent(FileSystemEventType EventType, params string[] Parameters);
