/*
 * Defines an empty event type whose only information is its type.
 */
namespace DriveV4.Core;

public class ApiUnauthorizedEvent
{
    public ApiUnauthorizedEvent() { }
}
