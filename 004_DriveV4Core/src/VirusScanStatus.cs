/*
 * Virus scan states numbered 0 to 3, with None as the default value.
 */
namespace DriveV4.Core
{
public enum VirusScanStatus
{ 
    None = 0,
    Scanning = 1,
    Clean = 2,
    Infected = 3,
}
}
