/*
 * WinUI page code-behind that obtains its view model through App.GetService and loads its XAML
 * layout.
 */
using DriveV4.ViewModels;
using Microsoft.UI.Xaml.Controls;

namespace DriveV4.Views
{
    public sealed partial class UpdateNodesPage : Page
    {
        /// <summary>
        /// Initialized before the constructor body runs, so the view model exists when
        /// InitializeComponent executes.
        /// </summary>
        private UpdateNodesPageViewModel ViewModel { get; } = App.GetService<UpdateNodesPageViewModel>();

        public UpdateNodesPage()
        {
            this.InitializeComponent();
        }
    }
}
