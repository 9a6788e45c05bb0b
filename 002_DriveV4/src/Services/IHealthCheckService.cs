/*
 * Contract to start and stop health checking, or await one check.
 */
namespace DriveV4.Services;

public interface IHealthCheckService
{
    void Start();
    void Stop();
    Task HealthCheckAsync();
}
