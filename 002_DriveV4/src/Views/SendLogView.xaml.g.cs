using System.Linq;

namespace DriveV4.Views
{
    public sealed partial class SendLogView : global::Microsoft.UI.Xaml.Controls.UserControl
    {
        private global::DriveV4.ViewModels.SendLogViewModel ViewModel { get; } = App.GetService<global::DriveV4.ViewModels.SendLogViewModel>();

        public SendLogView()
        {
            this.InitializeComponent();
        }

        private void TreeView_OnSelectionChanged(global::Microsoft.UI.Xaml.Controls.TreeView sender,
            global::Microsoft.UI.Xaml.Controls.TreeViewSelectionChangedEventArgs args)
        {
            ViewModel.SelectedItems.Value = sender.SelectedItems.Select(x => (global::DriveV4.ViewModels.LogFileViewModel)x).ToArray();
        }
    }
}
