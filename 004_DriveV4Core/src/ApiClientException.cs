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
/// Its DeviceStatus is never assigned here, so it is always the default LoginStatus.
/// </summary>
public class DeviceRestrictedException : Exception
{
	public LoginStatus DeviceStatus { get; }
}

public class UploadRetryScheduledException : Exception
{
	public UploadRetryScheduledException() : base() { }
}
