/*
 * Wraps a single `Frame` for page navigation and window opening. A page requested before any frame
 * exists is remembered by type only, and `SetFrame` navigates to it once a frame is supplied.
 * Navigation is skipped when the frame already shows the same page type and the parameter is null
 * or equal to the last one used. After each navigation with a non-null parameter, the page gets
 * the parameter if it implements `INavigated`.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Numerics;

namespace DriveV4.Services;

public class NavigationService
{
    private Type? _currentPageType;
    private Frame? _frame;
    private object? _lastParamUsed;
    
    public void SetFrame(Frame f)
    {
        // Detaches the handler from the old frame so that frame no longer forwards parameters.
        if (_frame != null)
        {
            UnregisterFrameEvents();
        }
        
        _frame = f;
        RegisterFrameEvents();

        if (_currentPageType != null)
        {
            // Replays the pending page without a parameter.
            Navigate(_currentPageType);
        }
    }
    
    public bool Navigate(Type pageType, object? parameter = null, NavigationTransitionInfo? infoOverride = null)
    {
        if (_frame == null)
        {
            // Only the page type is kept. The parameter and transition are not.
            _currentPageType = pageType;
            return false;
        }

        // prevent duplicate navigation
        if (_frame == null || (_frame.Content?.GetType() == pageType && (parameter == null || parameter.Equals(_lastParamUsed))))
        {
            return false;
        }

        var navigated = _frame.Navigate(pageType, parameter, infoOverride);
        if (navigated)
        {
            // Recorded only after a successful navigation, so a failed attempt does not affect
            // later duplicate checks.
            _lastParamUsed = parameter;
        }

        return navigated;
    }
    public bool Navigate<T>(object? parameter = null, NavigationTransitionInfo? infoOverride = null) where T : Page
    {
        return Navigate(typeof(T), parameter, infoOverride);
    }
    
    public void OpenWindow([System.Diagnostics.CodeAnalysis.DynamicallyAccessedMembers(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)]Type windowType, object? parameter = null)
    {
        // The type must have a public parameterless constructor, which the attribute preserves. A
        // type that is not a `Window` produces null, and nothing is activated.
        var window = Activator.CreateInstance(windowType) as Window;
        window?.Activate();
    }
    
    
    private void RegisterFrameEvents()
    {
        if (_frame == null) return;
        _frame.Navigated += Frame_Navigated;
    }

    private void UnregisterFrameEvents()
    {
        if (_frame == null) return;
        _frame.Navigated -= Frame_Navigated;
    }
    
    
    private void Frame_Navigated(object sender, NavigationEventArgs e)
    {
        // Navigations without a parameter do not call `OnNavigated`.
        if (e is not { Parameter: not null }) return;
        if (e.Content is INavigated s)
            s.OnNavigated(e.Parameter);
    }
}
