namespace DriveV4.DriveV4_XamlTypeInfo
{
    using global::System;
    using global::System.Reflection;

    using global::System.Diagnostics;
    using global::System.Collections.Generic;

    using global::Microsoft.UI.Xaml;
    using global::Microsoft.UI.Xaml.Data;
    using global::Microsoft.UI.Xaml.Markup;
    using global::Microsoft.UI.Xaml.Media;

    using global::DriveV4;
    using global::Microsoft.UI.Xaml.Controls;
    using global::CommunityToolkit.WinUI.Controls;


    internal partial class XamlTypeInfoProvider
    {

        private List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider> OtherProviders
        {
            get
            {
                if (_otherProviders is null)
                {
                    var myOtherProviders = new List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider>();
                    global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider xmlnsDefinitionProvider;
                    global::Microsoft.UI.Xaml.XamlTypeInfo.XamlControlsXamlMetaDataProvider xamlControlsXamlMetaDataProvider = new global::Microsoft.UI.Xaml.XamlTypeInfo.XamlControlsXamlMetaDataProvider();
                    myOtherProviders.Add(xamlControlsXamlMetaDataProvider);
                    xmlnsDefinitionProvider = new global::CommunityToolkit.WinUI.Controls.SettingsControlsRns.CommunityToolkit_WinUI_Controls_SettingsControls_XamlTypeInfo.XamlMetaDataProvider();
                    myOtherProviders.Add(xmlnsDefinitionProvider);
                    _otherProviders = myOtherProviders;
                }
                return _otherProviders;
            }
        }

        // Returns a known type if the underlying XamlUserinterface has separate code generation.
        private global::Microsoft.UI.Xaml.Markup.IXamlType CheckOtherMetadataProvidersForName(string typeName)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType = null;
            global::Microsoft.UI.Xaml.Markup.IXamlType foundXamlType = null;

            foreach(global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider metadataProvider in OtherProviders)
            {
                xamlType = metadataProvider.GetXamlType(typeName);
                if (xamlType is not null)
                {
                    if (xamlType.IsConstructible)
                    {
                        return xamlType;
                    }
                    else
                    {
                        foundXamlType = xamlType;
                    }
                }
            }
            return foundXamlType;
        }

        // Returns a known type if the underlying XamlUserinterface has separate code generation.
        private global::Microsoft.UI.Xaml.Markup.IXamlType CheckOtherMetadataProvidersForType(global::System.Type type)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType = null;
            global::Microsoft.UI.Xaml.Markup.IXamlType foundXamlType = null;

            foreach(global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider metadataProvider in OtherProviders)
            {
                xamlType = metadataProvider.GetXamlType(type);
                if (xamlType is not null)
                {
                    if (xamlType.IsConstructible)
                    {
                        return xamlType;
                    }
                    else
                    {
                        foundXamlType = xamlType;
                    }
                }
            }
            return foundXamlType;
        }
        private object get_0_XamlControlsResources_UseCompactResources(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.XamlControlsResources)instance).UseCompactResources;
        }
        private void set_0_XamlControlsResources_UseCompactResources(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.XamlControlsResources)instance).UseCompactResources = (bool)Value;
        }
        private object get_1_TaskbarIcon_ToolTipText(object instance)
        {
            return ((global::H.NotifyIcon.TaskbarIcon)instance).ToolTipText;
        }
        private void set_1_TaskbarIcon_ToolTipText(object instance, object Value)
        {
            ((global::H.NotifyIcon.TaskbarIcon)instance).ToolTipText = (global::System.String)Value;
        }
        private object get_2_TaskbarIcon_ContextMenuMode(object instance)
        {
            return ((global::H.NotifyIcon.TaskbarIcon)instance).ContextMenuMode;
        }
        private void set_2_TaskbarIcon_ContextMenuMode(object instance, object Value)
        {
            ((global::H.NotifyIcon.TaskbarIcon)instance).ContextMenuMode = (global::H.NotifyIcon.ContextMenuMode)Value;
        }
        private object get_3_TaskbarIcon_LeftClickCommand(object instance)
        {
            return ((global::H.NotifyIcon.TaskbarIcon)instance).LeftClickCommand;
        }
        private void set_3_TaskbarIcon_LeftClickCommand(object instance, object Value)
        {
            ((global::H.NotifyIcon.TaskbarIcon)instance).LeftClickCommand = (global::System.Windows.Input.ICommand)Value;
        }
        private object get_4_TaskbarIcon_NoLeftClickDelay(object instance)
        {
            return ((global::H.NotifyIcon.TaskbarIcon)instance).NoLeftClickDelay;
        }
        private void set_4_TaskbarIcon_NoLeftClickDelay(object instance, object Value)
        {
            ((global::H.NotifyIcon.TaskbarIcon)instance).NoLeftClickDelay = (global::System.Boolean)Value;
        }
        private object get_5_TaskbarIcon_IconSource(object instance)
        {
            return ((global::H.NotifyIcon.TaskbarIcon)instance).IconSource;
        }
        private void set_5_TaskbarIcon_IconSource(object instance, object Value)
        {
            ((global::H.NotifyIcon.TaskbarIcon)instance).IconSource = (global::Microsoft.UI.Xaml.Media.ImageSource)Value;
        }
        private object get_6_TaskbarIcon_TrayIcon(object instance)
        {
            return ((global::H.NotifyIcon.TaskbarIcon)instance).TrayIcon;
        }
        private object get_7_TaskbarIcon_IsCreated(object instance)
        {
            return ((global::H.NotifyIcon.TaskbarIcon)instance).IsCreated;
        }
        private object get_8_TaskbarIcon_IsDisposed(object instance)
        {
            return ((global::H.NotifyIcon.TaskbarIcon)instance).IsDisposed;
        }
        private object get_9_TaskbarIcon_SupportsCustomToolTips(object instance)
        {
            return ((global::H.NotifyIcon.TaskbarIcon)instance).SupportsCustomToolTips;
        }
        private object get_10_TaskbarIcon_DoubleClickCommand(object instance)
        {
            return ((global::H.NotifyIcon.TaskbarIcon)instance).DoubleClickCommand;
        }
        private void set_10_TaskbarIcon_DoubleClickCommand(object instance, object Value)
        {
            ((global::H.NotifyIcon.TaskbarIcon)instance).DoubleClickCommand = (global::System.Windows.Input.ICommand)Value;
        }
        private object get_11_TaskbarIcon_DoubleClickCommandParameter(object instance)
        {
            return ((global::H.NotifyIcon.TaskbarIcon)instance).DoubleClickCommandParameter;
        }
        private void set_11_TaskbarIcon_DoubleClickCommandParameter(object instance, object Value)
        {
            ((global::H.NotifyIcon.TaskbarIcon)instance).DoubleClickCommandParameter = (global::System.Object)Value;
        }
        private object get_12_TaskbarIcon_LeftClickCommandParameter(object instance)
        {
            return ((global::H.NotifyIcon.TaskbarIcon)instance).LeftClickCommandParameter;
        }
        private void set_12_TaskbarIcon_LeftClickCommandParameter(object instance, object Value)
        {
            ((global::H.NotifyIcon.TaskbarIcon)instance).LeftClickCommandParameter = (global::System.Object)Value;
        }
        private object get_13_TaskbarIcon_RightClickCommand(object instance)
        {
            return ((global::H.NotifyIcon.TaskbarIcon)instance).RightClickCommand;
        }
        private void set_13_TaskbarIcon_RightClickCommand(object instance, object Value)
        {
            ((global::H.NotifyIcon.TaskbarIcon)instance).RightClickCommand = (global::System.Windows.Input.ICommand)Value;
        }
        private object get_14_TaskbarIcon_RightClickCommandParameter(object instance)
        {
            return ((global::H.NotifyIcon.TaskbarIcon)instance).RightClickCommandParameter;
        }
        private void set_14_TaskbarIcon_RightClickCommandParameter(object instance, object Value)
        {
            ((global::H.NotifyIcon.TaskbarIcon)instance).RightClickCommandParameter = (global::System.Object)Value;
        }
        private object get_15_TaskbarIcon_MiddleClickCommand(object instance)
        {
            return ((global::H.NotifyIcon.TaskbarIcon)instance).MiddleClickCommand;
        }
        private void set_15_TaskbarIcon_MiddleClickCommand(object instance, object Value)
        {
            ((global::H.NotifyIcon.TaskbarIcon)instance).MiddleClickCommand = (global::System.Windows.Input.ICommand)Value;
        }
        private object get_16_TaskbarIcon_MiddleClickCommandParameter(object instance)
        {
            return ((global::H.NotifyIcon.TaskbarIcon)instance).MiddleClickCommandParameter;
        }
        private void set_16_TaskbarIcon_MiddleClickCommandParameter(object instance, object Value)
        {
            ((global::H.NotifyIcon.TaskbarIcon)instance).MiddleClickCommandParameter = (global::System.Object)Value;
        }
        private object get_17_TaskbarIcon_MenuActivation(object instance)
        {
            return ((global::H.NotifyIcon.TaskbarIcon)instance).MenuActivation;
        }
        private void set_17_TaskbarIcon_MenuActivation(object instance, object Value)
        {
            ((global::H.NotifyIcon.TaskbarIcon)instance).MenuActivation = (global::H.NotifyIcon.Core.PopupActivationMode)Value;
        }
        private object get_18_TaskbarIcon_PopupActivation(object instance)
        {
            return ((global::H.NotifyIcon.TaskbarIcon)instance).PopupActivation;
        }
        private void set_18_TaskbarIcon_PopupActivation(object instance, object Value)
        {
            ((global::H.NotifyIcon.TaskbarIcon)instance).PopupActivation = (global::H.NotifyIcon.Core.PopupActivationMode)Value;
        }
        private object get_19_TaskbarIcon_TrayPopup(object instance)
        {
            return ((global::H.NotifyIcon.TaskbarIcon)instance).TrayPopup;
        }
        private void set_19_TaskbarIcon_TrayPopup(object instance, object Value)
        {
            ((global::H.NotifyIcon.TaskbarIcon)instance).TrayPopup = (global::Microsoft.UI.Xaml.UIElement)Value;
        }
        private object get_20_TaskbarIcon_TrayPopupResolved(object instance)
        {
            return ((global::H.NotifyIcon.TaskbarIcon)instance).TrayPopupResolved;
        }
        private object get_21_TaskbarIcon_PopupPlacement(object instance)
        {
            return ((global::H.NotifyIcon.TaskbarIcon)instance).PopupPlacement;
        }
        private void set_21_TaskbarIcon_PopupPlacement(object instance, object Value)
        {
            ((global::H.NotifyIcon.TaskbarIcon)instance).PopupPlacement = (global::Microsoft.UI.Xaml.Controls.Primitives.PlacementMode)Value;
        }
        private object get_22_TaskbarIcon_PopupOffset(object instance)
        {
            return ((global::H.NotifyIcon.TaskbarIcon)instance).PopupOffset;
        }
        private void set_22_TaskbarIcon_PopupOffset(object instance, object Value)
        {
            ((global::H.NotifyIcon.TaskbarIcon)instance).PopupOffset = (global::Microsoft.UI.Xaml.Thickness)Value;
        }
        private object get_23_TaskbarIcon_Id(object instance)
        {
            return ((global::H.NotifyIcon.TaskbarIcon)instance).Id;
        }
        private void set_23_TaskbarIcon_Id(object instance, object Value)
        {
            ((global::H.NotifyIcon.TaskbarIcon)instance).Id = (global::System.Guid)Value;
        }
        private object get_24_TaskbarIcon_CustomName(object instance)
        {
            return ((global::H.NotifyIcon.TaskbarIcon)instance).CustomName;
        }
        private void set_24_TaskbarIcon_CustomName(object instance, object Value)
        {
            ((global::H.NotifyIcon.TaskbarIcon)instance).CustomName = (global::System.String)Value;
        }
        private object get_25_TaskbarIcon_Icon(object instance)
        {
            return ((global::H.NotifyIcon.TaskbarIcon)instance).Icon;
        }
        private void set_25_TaskbarIcon_Icon(object instance, object Value)
        {
            ((global::H.NotifyIcon.TaskbarIcon)instance).Icon = (global::System.Drawing.Icon)Value;
        }
        private object get_26_TaskbarIcon_TrayToolTip(object instance)
        {
            return ((global::H.NotifyIcon.TaskbarIcon)instance).TrayToolTip;
        }
        private void set_26_TaskbarIcon_TrayToolTip(object instance, object Value)
        {
            ((global::H.NotifyIcon.TaskbarIcon)instance).TrayToolTip = (global::Microsoft.UI.Xaml.UIElement)Value;
        }
        private object get_27_TaskbarIcon_TrayToolTipResolved(object instance)
        {
            return ((global::H.NotifyIcon.TaskbarIcon)instance).TrayToolTipResolved;
        }
        private object get_28_TaskbarIcon_ParentTaskbarIcon(object instance)
        {
            return global::H.NotifyIcon.TaskbarIcon.GetParentTaskbarIcon((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }
        private void set_28_TaskbarIcon_ParentTaskbarIcon(object instance, object Value)
        {
            global::H.NotifyIcon.TaskbarIcon.SetParentTaskbarIcon((global::Microsoft.UI.Xaml.DependencyObject)instance, (global::H.NotifyIcon.TaskbarIcon)Value);
        }
        private object get_29_LocalizedExtension_Key(object instance)
        {
            return ((global::LocalizedExtension)instance).Key;
        }
        private void set_29_LocalizedExtension_Key(object instance, object Value)
        {
            ((global::LocalizedExtension)instance).Key = (global::System.String)Value;
        }
        private object get_30_SettingsCard_Header(object instance)
        {
            return ((global::CommunityToolkit.WinUI.Controls.SettingsCard)instance).Header;
        }
        private void set_30_SettingsCard_Header(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Controls.SettingsCard)instance).Header = (global::System.Object)Value;
        }
        private object get_31_SettingsCard_Description(object instance)
        {
            return ((global::CommunityToolkit.WinUI.Controls.SettingsCard)instance).Description;
        }
        private void set_31_SettingsCard_Description(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Controls.SettingsCard)instance).Description = (global::System.Object)Value;
        }
        private object get_32_SettingsCard_HeaderIcon(object instance)
        {
            return ((global::CommunityToolkit.WinUI.Controls.SettingsCard)instance).HeaderIcon;
        }
        private void set_32_SettingsCard_HeaderIcon(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Controls.SettingsCard)instance).HeaderIcon = (global::Microsoft.UI.Xaml.Controls.IconElement)Value;
        }
        private object get_33_SettingsCard_ActionIcon(object instance)
        {
            return ((global::CommunityToolkit.WinUI.Controls.SettingsCard)instance).ActionIcon;
        }
        private void set_33_SettingsCard_ActionIcon(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Controls.SettingsCard)instance).ActionIcon = (global::Microsoft.UI.Xaml.Controls.IconElement)Value;
        }
        private object get_34_SettingsCard_ActionIconToolTip(object instance)
        {
            return ((global::CommunityToolkit.WinUI.Controls.SettingsCard)instance).ActionIconToolTip;
        }
        private void set_34_SettingsCard_ActionIconToolTip(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Controls.SettingsCard)instance).ActionIconToolTip = (global::System.String)Value;
        }
        private object get_35_SettingsCard_IsClickEnabled(object instance)
        {
            return ((global::CommunityToolkit.WinUI.Controls.SettingsCard)instance).IsClickEnabled;
        }
        private void set_35_SettingsCard_IsClickEnabled(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Controls.SettingsCard)instance).IsClickEnabled = (global::System.Boolean)Value;
        }
        private object get_36_SettingsCard_ContentAlignment(object instance)
        {
            return ((global::CommunityToolkit.WinUI.Controls.SettingsCard)instance).ContentAlignment;
        }
        private void set_36_SettingsCard_ContentAlignment(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Controls.SettingsCard)instance).ContentAlignment = (global::CommunityToolkit.WinUI.Controls.ContentAlignment)Value;
        }
        private object get_37_SettingsCard_IsActionIconVisible(object instance)
        {
            return ((global::CommunityToolkit.WinUI.Controls.SettingsCard)instance).IsActionIconVisible;
        }
        private void set_37_SettingsCard_IsActionIconVisible(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Controls.SettingsCard)instance).IsActionIconVisible = (global::System.Boolean)Value;
        }
        private object get_38_DeveloperToolsPage_ViewModel(object instance)
        {
            return ((global::DriveV4.Views.DeveloperToolsPage)instance).ViewModel;
        }
        private object get_39_DeviceApplicationView_Message(object instance)
        {
            return ((global::DriveV4.Views.DeviceApplicationView)instance).Message;
        }
        private void set_39_DeviceApplicationView_Message(object instance, object Value)
        {
            ((global::DriveV4.Views.DeviceApplicationView)instance).Message = (global::System.String)Value;
        }
        private object get_40_RadioButtons_Items(object instance)
        {
            return ((global::System.Collections.Generic.IList<object>)((global::Microsoft.UI.Xaml.Controls.RadioButtons)instance).Items);
        }
        private object get_41_RadioButtons_SelectedIndex(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.RadioButtons)instance).SelectedIndex;
        }
        private void set_41_RadioButtons_SelectedIndex(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.RadioButtons)instance).SelectedIndex = (global::System.Int32)Value;
        }
        private object get_42_RadioButtons_Header(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.RadioButtons)instance).Header;
        }
        private void set_42_RadioButtons_Header(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.RadioButtons)instance).Header = (global::System.Object)Value;
        }
        private object get_43_RadioButtons_HeaderTemplate(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.RadioButtons)instance).HeaderTemplate;
        }
        private void set_43_RadioButtons_HeaderTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.RadioButtons)instance).HeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private object get_44_RadioButtons_ItemTemplate(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.RadioButtons)instance).ItemTemplate;
        }
        private void set_44_RadioButtons_ItemTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.RadioButtons)instance).ItemTemplate = (global::System.Object)Value;
        }
        private object get_45_RadioButtons_ItemsSource(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.RadioButtons)instance).ItemsSource;
        }
        private void set_45_RadioButtons_ItemsSource(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.RadioButtons)instance).ItemsSource = (global::System.Object)Value;
        }
        private object get_46_RadioButtons_MaxColumns(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.RadioButtons)instance).MaxColumns;
        }
        private void set_46_RadioButtons_MaxColumns(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.RadioButtons)instance).MaxColumns = (global::System.Int32)Value;
        }
        private object get_47_RadioButtons_SelectedItem(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.RadioButtons)instance).SelectedItem;
        }
        private void set_47_RadioButtons_SelectedItem(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.RadioButtons)instance).SelectedItem = (global::System.Object)Value;
        }
        private object get_48_ItemsRepeater_ItemTemplate(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemTemplate;
        }
        private void set_48_ItemsRepeater_ItemTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemTemplate = (global::System.Object)Value;
        }
        private object get_49_ItemsRepeater_Layout(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).Layout;
        }
        private void set_49_ItemsRepeater_Layout(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).Layout = (global::Microsoft.UI.Xaml.Controls.Layout)Value;
        }
        private object get_50_ItemsRepeater_Background(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).Background;
        }
        private void set_50_ItemsRepeater_Background(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).Background = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }
        private object get_51_ItemsRepeater_HorizontalCacheLength(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).HorizontalCacheLength;
        }
        private void set_51_ItemsRepeater_HorizontalCacheLength(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).HorizontalCacheLength = (global::System.Double)Value;
        }
        private object get_52_ItemsRepeater_ItemTransitionProvider(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemTransitionProvider;
        }
        private void set_52_ItemsRepeater_ItemTransitionProvider(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemTransitionProvider = (global::Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider)Value;
        }
        private object get_53_ItemsRepeater_ItemsSource(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemsSource;
        }
        private void set_53_ItemsRepeater_ItemsSource(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemsSource = (global::System.Object)Value;
        }
        private object get_54_ItemsRepeater_ItemsSourceView(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemsSourceView;
        }
        private object get_55_ItemsRepeater_VerticalCacheLength(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).VerticalCacheLength;
        }
        private void set_55_ItemsRepeater_VerticalCacheLength(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).VerticalCacheLength = (global::System.Double)Value;
        }
        private object get_56_StackLayout_Spacing(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.StackLayout)instance).Spacing;
        }
        private void set_56_StackLayout_Spacing(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.StackLayout)instance).Spacing = (global::System.Double)Value;
        }
        private object get_57_StackLayout_Orientation(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.StackLayout)instance).Orientation;
        }
        private void set_57_StackLayout_Orientation(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.StackLayout)instance).Orientation = (global::Microsoft.UI.Xaml.Controls.Orientation)Value;
        }
        private object get_58_Layout_IndexBasedLayoutOrientation(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.Layout)instance).IndexBasedLayoutOrientation;
        }
        private object get_59_SettingsExpander_Content(object instance)
        {
            return ((global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance).Content;
        }
        private void set_59_SettingsExpander_Content(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance).Content = (global::System.Object)Value;
        }
        private object get_60_SettingsExpander_Header(object instance)
        {
            return ((global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance).Header;
        }
        private void set_60_SettingsExpander_Header(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance).Header = (global::System.Object)Value;
        }
        private object get_61_SettingsExpander_Description(object instance)
        {
            return ((global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance).Description;
        }
        private void set_61_SettingsExpander_Description(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance).Description = (global::System.Object)Value;
        }
        private object get_62_SettingsExpander_Items(object instance)
        {
            return ((global::System.Collections.Generic.IList<object>)((global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance).Items);
        }
        private void set_62_SettingsExpander_Items(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance).Items = (global::System.Collections.Generic.IList<object>)Value;
        }
        private object get_63_SettingsExpander_ItemsSource(object instance)
        {
            return ((global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance).ItemsSource;
        }
        private void set_63_SettingsExpander_ItemsSource(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance).ItemsSource = (global::System.Object)Value;
        }
        private object get_64_SettingsExpander_ItemTemplate(object instance)
        {
            return ((global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance).ItemTemplate;
        }
        private void set_64_SettingsExpander_ItemTemplate(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance).ItemTemplate = (global::System.Object)Value;
        }
        private object get_65_SettingsExpander_ItemContainerStyleSelector(object instance)
        {
            return ((global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance).ItemContainerStyleSelector;
        }
        private void set_65_SettingsExpander_ItemContainerStyleSelector(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance).ItemContainerStyleSelector = (global::Microsoft.UI.Xaml.Controls.StyleSelector)Value;
        }
        private object get_66_SettingsExpander_HeaderIcon(object instance)
        {
            return ((global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance).HeaderIcon;
        }
        private void set_66_SettingsExpander_HeaderIcon(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance).HeaderIcon = (global::Microsoft.UI.Xaml.Controls.IconElement)Value;
        }
        private object get_67_SettingsExpander_ItemsHeader(object instance)
        {
            return ((global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance).ItemsHeader;
        }
        private void set_67_SettingsExpander_ItemsHeader(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance).ItemsHeader = (global::Microsoft.UI.Xaml.UIElement)Value;
        }
        private object get_68_SettingsExpander_ItemsFooter(object instance)
        {
            return ((global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance).ItemsFooter;
        }
        private void set_68_SettingsExpander_ItemsFooter(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance).ItemsFooter = (global::Microsoft.UI.Xaml.UIElement)Value;
        }
        private object get_69_SettingsExpander_IsExpanded(object instance)
        {
            return ((global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance).IsExpanded;
        }
        private void set_69_SettingsExpander_IsExpanded(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Controls.SettingsExpander)instance).IsExpanded = (global::System.Boolean)Value;
        }
        private object get_70_ProgressBar_ShowPaused(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).ShowPaused;
        }
        private void set_70_ProgressBar_ShowPaused(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).ShowPaused = (global::System.Boolean)Value;
        }
        private object get_71_ProgressBar_ShowError(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).ShowError;
        }
        private void set_71_ProgressBar_ShowError(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).ShowError = (global::System.Boolean)Value;
        }
        private object get_72_ProgressBar_IsIndeterminate(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).IsIndeterminate;
        }
        private void set_72_ProgressBar_IsIndeterminate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).IsIndeterminate = (global::System.Boolean)Value;
        }
        private object get_73_ProgressBar_TemplateSettings(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).TemplateSettings;
        }
        private object get_74_TreeView_SelectionMode(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).SelectionMode;
        }
        private void set_74_TreeView_SelectionMode(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).SelectionMode = (global::Microsoft.UI.Xaml.Controls.TreeViewSelectionMode)Value;
        }
        private object get_75_TreeView_ItemsSource(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemsSource;
        }
        private void set_75_TreeView_ItemsSource(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemsSource = (global::System.Object)Value;
        }
        private object get_76_TreeView_ItemTemplate(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemTemplate;
        }
        private void set_76_TreeView_ItemTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private object get_77_TreeView_CanDragItems(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).CanDragItems;
        }
        private void set_77_TreeView_CanDragItems(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).CanDragItems = (global::System.Boolean)Value;
        }
        private object get_78_TreeView_CanReorderItems(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).CanReorderItems;
        }
        private void set_78_TreeView_CanReorderItems(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).CanReorderItems = (global::System.Boolean)Value;
        }
        private object get_79_TreeView_ItemContainerStyle(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemContainerStyle;
        }
        private void set_79_TreeView_ItemContainerStyle(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemContainerStyle = (global::Microsoft.UI.Xaml.Style)Value;
        }
        private object get_80_TreeView_ItemContainerStyleSelector(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemContainerStyleSelector;
        }
        private void set_80_TreeView_ItemContainerStyleSelector(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemContainerStyleSelector = (global::Microsoft.UI.Xaml.Controls.StyleSelector)Value;
        }
        private object get_81_TreeView_ItemContainerTransitions(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemContainerTransitions;
        }
        private void set_81_TreeView_ItemContainerTransitions(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemContainerTransitions = (global::Microsoft.UI.Xaml.Media.Animation.TransitionCollection)Value;
        }
        private object get_82_TreeView_ItemTemplateSelector(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemTemplateSelector;
        }
        private void set_82_TreeView_ItemTemplateSelector(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemTemplateSelector = (global::Microsoft.UI.Xaml.Controls.DataTemplateSelector)Value;
        }
        private object get_83_TreeView_RootNodes(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).RootNodes;
        }
        private object get_84_TreeViewNode_Children(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Children;
        }
    }
}
