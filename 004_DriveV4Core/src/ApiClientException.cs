/*
 * Declares exception types that carry no message or data of their own, so callers tell outcomes
 * apart by catching the specific type. Only DeviceRestrictedException holds a value.
 */
namespace DriveV4.Core;

public class LoginForbiddenException : Exception
{
    public LoginForbiddenException() : base() { }
}

public class TwoFactorAuthenticationRequiredException : Exception
{
    public TwoFactorAuthenticationRequiredException() : base() { }
}

public class DeviceApplicationInvalidInputException : Exception
{
	public DeviceApplicationInvalidInputException() : base() { }
}

public class DeviceApplicationFailedException : Exception
{
	public DeviceApplicationFailedException() : base() { }
}

public class CommitPassedThroughException : Exception
{
	public CommitPassedThroughException() : base() { }
}

/// <summary>
/// DeviceStatus is the device state the server's 403 named.
/// </summary>
public class DeviceRestrictedException(LoginStatus deviceStatus) : Exception
{
	/// <summary>
	/// Set once from the constructor argument and read-only afterwards.
	/// </summary>
	public LoginStatus DeviceStatus { get; } = deviceStatus;
}

public class UploadRetryScheduledException : Exception
{
	public UploadRetryScheduledException() : base() { }
}
