namespace DriveV4.Views
{
    public sealed partial class DashboardPage : global::Microsoft.UI.Xaml.Controls.Page
    {

        private global::DriveV4.ViewModels.DashboardPageViewModel ViewModel { get; } = App.GetService<DriveV4.ViewModels.DashboardPageViewModel>();
        public DashboardPage()
        {
            InitializeComponent();
        }
    }
}
