#pragma warning disable 1591
#pragma warning disable 0169
#pragma warning disable 0649
#pragma warning disable 1573

namespace DriveV4.DriveV4_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private void StaticInitializer_13_ContextMenuMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::H.NotifyIcon.ContextMenuMode).TypeHandle);
        }

        private void StaticInitializer_14_Enum()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::System.Enum).TypeHandle);
        }

        private void StaticInitializer_15_ValueType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::System.ValueType).TypeHandle);
        }

        private void StaticInitializer_16_ICommand()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::System.Windows.Input.ICommand).TypeHandle);
        }

        private void StaticInitializer_18_TrayIcon()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::H.NotifyIcon.Core.TrayIcon).TypeHandle);
        }

        private void StaticInitializer_19_PopupActivationMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::H.NotifyIcon.Core.PopupActivationMode).TypeHandle);
        }

        private void StaticInitializer_23_Thickness()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Thickness).TypeHandle);
        }

        private void StaticInitializer_24_Guid()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::System.Guid).TypeHandle);
        }

        private void StaticInitializer_25_Icon()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::System.Drawing.Icon).TypeHandle);
        }

        private void StaticInitializer_26_MarshalByRefObject()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::System.MarshalByRefObject).TypeHandle);
        }

        private void StaticInitializer_29_LoginView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::DriveV4.Views.LoginView).TypeHandle);
        }

        private void StaticInitializer_31_UserStateView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::DriveV4.Views.UserStateView).TypeHandle);
        }

        private void StaticInitializer_32_DeltaSyncView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::DriveV4.Views.DeltaSyncView).TypeHandle);
        }

        private void StaticInitializer_33_SyncNodeProgressView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::DriveV4.Views.SyncNodeProgressView).TypeHandle);
        }

        private void StaticInitializer_34_LocalizedExtension()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::LocalizedExtension).TypeHandle);
        }

        private void StaticInitializer_36_DashboardPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::DriveV4.Views.DashboardPage).TypeHandle);
        }

        private void StaticInitializer_38_SettingsCard()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::CommunityToolkit.WinUI.Controls.SettingsCard).TypeHandle);
        }

        private void StaticInitializer_42_ContentAlignment()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::CommunityToolkit.WinUI.Controls.ContentAlignment).TypeHandle);
        }

        private void StaticInitializer_43_DeveloperToolsPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::DriveV4.Views.DeveloperToolsPage).TypeHandle);
        }

        private void StaticInitializer_44_DeveloperToolsPageViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::DriveV4.ViewModels.DeveloperToolsPageViewModel).TypeHandle);
        }

        private void StaticInitializer_45_DeviceApplicationView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::DriveV4.Views.DeviceApplicationView).TypeHandle);
        }

        private void StaticInitializer_46_ForceSyncView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::DriveV4.Views.ForceSyncView).TypeHandle);
        }

        private void StaticInitializer_47_RadioButtons()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.RadioButtons).TypeHandle);
        }

        private void StaticInitializer_49_IList()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::System.Collections.Generic.IList<object>).TypeHandle);
        }

        private void StaticInitializer_52_ItemsRepeater()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.ItemsRepeater).TypeHandle);
        }

        private void StaticInitializer_53_Layout()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.Layout).TypeHandle);
        }

        private void StaticInitializer_56_ItemCollectionTransitionProvider()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider).TypeHandle);
        }

        private void StaticInitializer_57_ItemsSourceView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.ItemsSourceView).TypeHandle);
        }

        private void StaticInitializer_58_StackLayout()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.StackLayout).TypeHandle);
        }

        private void StaticInitializer_59_VirtualizingLayout()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.VirtualizingLayout).TypeHandle);
        }

        private void StaticInitializer_61_IndexBasedLayoutOrientation()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation).TypeHandle);
        }

        private void StaticInitializer_62_ShellView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::DriveV4.Views.ShellView).TypeHandle);
        }

        private void StaticInitializer_63_MainWindow()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::DriveV4.Views.MainWindow).TypeHandle);
        }

        private void StaticInitializer_65_NotificationListPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::DriveV4.Views.NotificationListPage).TypeHandle);
        }

        private void StaticInitializer_66_SettingsExpander()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::CommunityToolkit.WinUI.Controls.SettingsExpander).TypeHandle);
        }

        private void StaticInitializer_68_ProxySettingsView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::DriveV4.Views.ProxySettingsView).TypeHandle);
        }

        private void StaticInitializer_69_ProgressBar()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.ProgressBar).TypeHandle);
        }

        private void StaticInitializer_71_ProgressBarTemplateSettings()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings).TypeHandle);
        }

        private void StaticInitializer_72_TreeView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.TreeView).TypeHandle);
        }

        private void StaticInitializer_73_TreeViewSelectionMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.TreeViewSelectionMode).TypeHandle);
        }

        private void StaticInitializer_77_IList()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.TreeViewNode>).TypeHandle);
        }

        private void StaticInitializer_78_TreeViewNode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.TreeViewNode).TypeHandle);
        }

        private void StaticInitializer_79_SendLogView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::DriveV4.Views.SendLogView).TypeHandle);
        }

        private void StaticInitializer_80_ScrollView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.ScrollView).TypeHandle);
        }

        private void StaticInitializer_82_ScrollingScrollMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.ScrollingScrollMode).TypeHandle);
        }

        private void StaticInitializer_83_ScrollingContentOrientation()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.ScrollingContentOrientation).TypeHandle);
        }

        private void StaticInitializer_84_CompositionPropertySet()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Composition.CompositionPropertySet).TypeHandle);
        }

        private void StaticInitializer_85_CompositionObject()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Composition.CompositionObject).TypeHandle);
        }

        private void StaticInitializer_86_ScrollingScrollBarVisibility()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.ScrollingScrollBarVisibility).TypeHandle);
        }

        private void StaticInitializer_87_ScrollingChainMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.ScrollingChainMode).TypeHandle);
        }

        private void StaticInitializer_88_ScrollingRailMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.ScrollingRailMode).TypeHandle);
        }

        private void StaticInitializer_89_ScrollingInputKinds()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.ScrollingInputKinds).TypeHandle);
        }

        private void StaticInitializer_90_ScrollPresenter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter).TypeHandle);
        }

        private void StaticInitializer_91_ScrollingInteractionState()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.ScrollingInteractionState).TypeHandle);
        }

        private void StaticInitializer_93_ScrollingZoomMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.ScrollingZoomMode).TypeHandle);
        }

        private void StaticInitializer_94_SettingsPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::DriveV4.Views.SettingsPage).TypeHandle);
        }

        private void StaticInitializer_95_SettingsPageViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::DriveV4.ViewModels.SettingsPageViewModel).TypeHandle);
        }

        private void StaticInitializer_96_NavigationView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.NavigationView).TypeHandle);
        }

        private void StaticInitializer_97_NavigationViewBackButtonVisible()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible).TypeHandle);
        }

        private void StaticInitializer_98_NavigationViewPaneDisplayMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode).TypeHandle);
        }

        private void StaticInitializer_100_NavigationViewDisplayMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode).TypeHandle);
        }

        private void StaticInitializer_101_NavigationViewOverflowLabelMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode).TypeHandle);
        }

        private void StaticInitializer_102_NavigationViewSelectionFollowsFocus()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus).TypeHandle);
        }

        private void StaticInitializer_103_NavigationViewShoulderNavigationEnabled()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled).TypeHandle);
        }

        private void StaticInitializer_104_NavigationViewTemplateSettings()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings).TypeHandle);
        }

        private void StaticInitializer_105_ProgressRing()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.ProgressRing).TypeHandle);
        }

        private void StaticInitializer_106_ProgressRingTemplateSettings()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings).TypeHandle);
        }

        private void StaticInitializer_107_InfoBar()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.InfoBar).TypeHandle);
        }

        private void StaticInitializer_108_InfoBarSeverity()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.InfoBarSeverity).TypeHandle);
        }

        private void StaticInitializer_110_InfoBarTemplateSettings()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings).TypeHandle);
        }

        private void StaticInitializer_111_SplashPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::DriveV4.Views.SplashPage).TypeHandle);
        }

        private void StaticInitializer_112_SplashPageViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::DriveV4.ViewModels.SplashPageViewModel).TypeHandle);
        }

        private void StaticInitializer_113_SplashWindow()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::DriveV4.Views.SplashWindow).TypeHandle);
        }

        private void StaticInitializer_114_SplashWindowViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::DriveV4.ViewModels.SplashWindowViewModel).TypeHandle);
        }

        private void StaticInitializer_115_TwoFactorInputView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::DriveV4.Views.TwoFactorInputView).TypeHandle);
        }

        private void StaticInitializer_116_TwoFactorType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::DriveV4.Core.TwoFactorType).TypeHandle);
        }

        private void StaticInitializer_117_UpdateNodesPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(global::DriveV4.Views.UpdateNodesPage).TypeHandle);
        }

        private void MapAdd_0_XamlControlsResources(
            object instance,
            object key,
            object item)
        {
            global::System.Collections.Generic.IDictionary<object, object> instanceAsT = (global::System.Collections.Generic.IDictionary<object, object>)instance;
            object keyAsT = (object)key;
            object itemAsT = (object)item;
            instanceAsT.Add(
                keyAsT,
                itemAsT);
        }

        private void VectorAdd_49_IList(
            object instance,
            object item)
        {
            global::System.Collections.Generic.ICollection<object> instanceAsT = (global::System.Collections.Generic.ICollection<object>)instance;
            object itemAsT = (object)item;
            instanceAsT.Add(
                itemAsT);
        }

        private void VectorAdd_77_IList(
            object instance,
            object item)
        {
            global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Controls.TreeViewNode> instanceAsT = (global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Controls.TreeViewNode>)instance;
            global::Microsoft.UI.Xaml.Controls.TreeViewNode itemAsT = (global::Microsoft.UI.Xaml.Controls.TreeViewNode)item;
            instanceAsT.Add(
                itemAsT);
        }
    }
}
