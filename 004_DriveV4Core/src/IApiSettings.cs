/*
 * Read-only connection values: two addresses, an API key name and value, and a user agent.
 */
namespace DriveV4.Core;

public interface IApiSettings
{
    string BaseAddress { get; }

    string VersionAddress { get; }

    string ApiKey { get; }

    string ApiKeyValue { get; }

    string UserAgent { get; }
}
