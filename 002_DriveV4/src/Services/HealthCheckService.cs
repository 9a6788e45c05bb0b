/*
 * Keeps `ApplicationState.IsHealth` up to date by calling the API health check. The check runs on
 * a 15-second UI timer once `Start` has been called, and right away whenever the network address
 * or availability changes. While the service is reported healthy, the timer lets four ticks go by
 * between checks. A single flag drops any check requested while another is still running.
 */
using DriveV4.Core;
using DriveV4.Models;
using Microsoft.UI.Xaml;
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Net.NetworkInformation;
using System.Threading;

namespace DriveV4.Services
{
    public class HealthCheckService : IHealthCheckService, IDisposable
    {
        private readonly IApiClient _apiService;
        private readonly ApplicationState _applicationState;
        private readonly DispatcherTimer _timer;
        
        private bool _isChecking = false;
        private int _skipCounter = 0;
        
        public HealthCheckService(IApiClient apiService, ApplicationState applicationState)
        {
            _apiService = apiService;
            _applicationState = applicationState;

            // The handlers are attached to static events, which keep this instance reachable until
            // `Dispose` detaches them.
            NetworkChange.NetworkAvailabilityChanged += NetworkChangeOnNetworkAvailabilityChanged;
            NetworkChange.NetworkAddressChanged += NetworkChangeOnNetworkAddressChanged;
            
            _timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(15)
            };
            _timer.Tick += Timer_Tick;
        }

        public void Dispose()
        {
            _timer.Stop();
            _timer.Tick -= Timer_Tick;

            NetworkChange.NetworkAvailabilityChanged -= NetworkChangeOnNetworkAvailabilityChanged;
            NetworkChange.NetworkAddressChanged -= NetworkChangeOnNetworkAddressChanged;
        }
        
        public async Task HealthCheckAsync()
        {
            // Overlapping requests from the timer and the network events return here at once
            // instead of queuing.
            if (_isChecking) return;
            _isChecking = true;
            
            // Each health call is cancelled if it takes longer than 10 seconds.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            
            _applicationState.IsHealth = await _apiService.HealthCheckAsync(cts.Token);
            // A completed check restarts the skip count, including checks started by network
            // changes.
            _skipCounter = 0;
            _isChecking = false;
        }
        
        public void Start()
        {
            _timer.Start();
        }
        
        public void Stop()
        {
            _timer.Stop();
        }
        
        private void NetworkChangeOnNetworkAddressChanged(object? sender, EventArgs e)
        {
            _ = HealthCheckAsync();
        }
        
        private void NetworkChangeOnNetworkAvailabilityChanged(object? sender, NetworkAvailabilityEventArgs e)
        {
            _ = HealthCheckAsync();
        }
        
        private void Timer_Tick(object? sender, object e)
        {
            // When healthy, ticks 1–4 only increment the counter and tick 5 runs the check. That
            // gives one check about every 75 seconds. When unhealthy, every 15-second tick checks.
            if (_applicationState is { IsHealth: true } && _skipCounter < 4)
            {
                _skipCounter++;
                return;
            }
            
            _ = HealthCheckAsync();
        }
    }
}
