/*
 * Keeps the main window's title, position and size as reactive properties. The title is the
 * application name plus version, with a localized offline suffix added whenever the application
 * state reports it is not healthy.
 */
using DriveV4;
using DriveV4.Core;
using DriveV4.Models;
using R3;
using Windows.Graphics;

namespace DriveV4.ViewModels;

[ViewModel]
public class MainWindowViewModel : IDisposable
{
    private readonly string _baseTitle = App.ApplicationName + " " + App.Current.VersionString;

    public MainWindowViewModel(ApplicationState applicationState)
    {
        Title = new BindableReactiveProperty<string>(_baseTitle);
        // Passing true pushes the current IsHealth value on subscribe, so the title is correct
        // before any change occurs.
        applicationState.ObservePropertyChanged(x => x.IsHealth, true)
            .Subscribe(x => Title.Value = _baseTitle + (x ? "" : " - (" + LocalizeHelper.GetLocalizedString("UI_Offline") + ")"));
        Position = new ReactiveProperty<PointInt32>();
        Size = new ReactiveProperty<SizeInt32>(new SizeInt32(1200, 600));
    }

    public BindableReactiveProperty<string> Title { get; }

    public ReactiveProperty<PointInt32> Position { get; }

    public ReactiveProperty<SizeInt32> Size { get; }

    public void Dispose()
    {
        Disposable.Dispose();
    }
}
