/*
 * User control exposing a Message property backed directly by its MessageTextBox text, with no
 * separate stored copy.
 */
namespace DriveV4.Views;
using CommunityToolkit.WinUI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml.Controls;

public sealed partial class DeviceApplicationView : UserControl {
    public DeviceApplicationView() {
        this.InitializeComponent();
    }

    public string Message {
        get => this.MessageTextBox.Text;
        set {
            this.MessageTextBox.Text = value;
        }
    }
}
