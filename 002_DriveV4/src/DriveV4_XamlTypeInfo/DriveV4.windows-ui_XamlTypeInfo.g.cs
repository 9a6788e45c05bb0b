#pragma warning disable 1591

namespace DriveV4.DriveV4_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private global::Microsoft.UI.Xaml.Markup.IXamlType CreateXamlType(int typeIndex)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType returnValue = default(global::Microsoft.UI.Xaml.Markup.IXamlType);
            global::System.String typeName = _typeNameTable[typeIndex];
            global::System.Type userType = _typeTable[typeIndex];
            switch (typeIndex)
            {
                case 0:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.ResourceDictionary"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.XamlControlsResources
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_0_XamlControlsResources;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_0_XamlControlsResources;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).DictionaryAdd = MapAdd_0_XamlControlsResources;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("UseCompactResources");
                    //End Xaml Microsoft.UI.Xaml.Controls.XamlControlsResources
                    break;
                case 1:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 2:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 3:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 4:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Object"));
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_4_BoolToVisibilityConverter;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_4_BoolToVisibilityConverter;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsLocalType();
                    break;
                case 5:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Object"));
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_5_InvertBoolConverter;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_5_InvertBoolConverter;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsLocalType();
                    break;
                case 6:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Object"));
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_6_ValueToVisibilityConverter;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_6_ValueToVisibilityConverter;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsLocalType();
                    break;
                case 7:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Object"));
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_7_ValueToVisibilityInvertConverter;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_7_ValueToVisibilityInvertConverter;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsLocalType();
                    break;
                case 8:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Object"));
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_8_SizeToReadableStringConverter;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_8_SizeToReadableStringConverter;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsLocalType();
                    break;
                case 9:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Object"));
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_9_StringFormatterValueConverter;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_9_StringFormatterValueConverter;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsLocalType();
                    break;
                case 10:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.FrameworkElement"));
                    // Begin Xaml H.NotifyIcon.TaskbarIcon
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_10_TaskbarIcon;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_10_TaskbarIcon;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ToolTipText");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ContextMenuMode");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("LeftClickCommand");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("NoLeftClickDelay");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("IconSource");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("TrayIcon");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("IsCreated");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("IsDisposed");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("SupportsCustomToolTips");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("DoubleClickCommand");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("DoubleClickCommandParameter");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("LeftClickCommandParameter");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("RightClickCommand");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("RightClickCommandParameter");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("MiddleClickCommand");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("MiddleClickCommandParameter");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("MenuActivation");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("PopupActivation");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("TrayPopup");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("TrayPopupResolved");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("PopupPlacement");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("PopupOffset");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("Id");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("CustomName");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("Icon");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("TrayToolTip");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("TrayToolTipResolved");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ParentTaskbarIcon");
                    //End Xaml H.NotifyIcon.TaskbarIcon
                    break;
                case 11:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 12:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 13:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("System.Enum"));
                    // Begin Xaml H.NotifyIcon.ContextMenuMode
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_13_ContextMenuMode;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("PopupMenu", global::H.NotifyIcon.ContextMenuMode.PopupMenu);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("SecondWindow", global::H.NotifyIcon.ContextMenuMode.SecondWindow);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("ActiveWindow", global::H.NotifyIcon.ContextMenuMode.ActiveWindow);
                    //End Xaml H.NotifyIcon.ContextMenuMode
                    break;
                case 14:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("System.ValueType"));
                    // Begin Xaml System.Enum
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_14_Enum;
                    //End Xaml System.Enum
                    break;
                case 15:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Object"));
                    // Begin Xaml System.ValueType
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_15_ValueType;
                    //End Xaml System.ValueType
                    break;
                case 16:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        null);
                    // Begin Xaml System.Windows.Input.ICommand
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_16_ICommand;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsReturnTypeStub();
                    //End Xaml System.Windows.Input.ICommand
                    break;
                case 17:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 18:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Object"));
                    // Begin Xaml H.NotifyIcon.Core.TrayIcon
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_18_TrayIcon;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsReturnTypeStub();
                    //End Xaml H.NotifyIcon.Core.TrayIcon
                    break;
                case 19:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("System.Enum"));
                    // Begin Xaml H.NotifyIcon.Core.PopupActivationMode
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_19_PopupActivationMode;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("LeftClick", global::H.NotifyIcon.Core.PopupActivationMode.LeftClick);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("RightClick", global::H.NotifyIcon.Core.PopupActivationMode.RightClick);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("DoubleClick", global::H.NotifyIcon.Core.PopupActivationMode.DoubleClick);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("LeftOrRightClick", global::H.NotifyIcon.Core.PopupActivationMode.LeftOrRightClick);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("LeftOrDoubleClick", global::H.NotifyIcon.Core.PopupActivationMode.LeftOrDoubleClick);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("MiddleClick", global::H.NotifyIcon.Core.PopupActivationMode.MiddleClick);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("All", global::H.NotifyIcon.Core.PopupActivationMode.All);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("None", global::H.NotifyIcon.Core.PopupActivationMode.None);
                    //End Xaml H.NotifyIcon.Core.PopupActivationMode
                    break;
                case 20:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 21:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 22:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 23:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("System.ValueType"));
                    // Begin Xaml Microsoft.UI.Xaml.Thickness
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_23_Thickness;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsReturnTypeStub();
                    //End Xaml Microsoft.UI.Xaml.Thickness
                    break;
                case 24:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("System.ValueType"));
                    // Begin Xaml System.Guid
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_24_Guid;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsReturnTypeStub();
                    //End Xaml System.Guid
                    break;
                case 25:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("System.MarshalByRefObject"));
                    // Begin Xaml System.Drawing.Icon
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_25_Icon;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsReturnTypeStub();
                    //End Xaml System.Drawing.Icon
                    break;
                case 26:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Object"));
                    // Begin Xaml System.MarshalByRefObject
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_26_MarshalByRefObject;
                    //End Xaml System.MarshalByRefObject
                    break;
                case 27:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 28:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 29:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_29_LoginView;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_29_LoginView;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsLocalType();
                    break;
                case 30:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 31:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_31_UserStateView;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_31_UserStateView;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsLocalType();
                    break;
                case 32:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_32_DeltaSyncView;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_32_DeltaSyncView;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsLocalType();
                    break;
                case 33:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_33_SyncNodeProgressView;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_33_SyncNodeProgressView;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsLocalType();
                    break;
                case 34:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Microsoft.UI.Xaml.Markup.MarkupExtension"));
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_34_LocalizedExtension;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_34_LocalizedExtension;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("Key");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsMarkupExtension();
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsLocalType();
                    break;
                case 35:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 36:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_36_DashboardPage;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_36_DashboardPage;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsLocalType();
                    break;
                case 37:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 38:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Primitives.ButtonBase"));
                    // Begin Xaml CommunityToolkit.WinUI.Controls.SettingsCard
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_38_SettingsCard;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_38_SettingsCard;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("Header");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("Description");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("HeaderIcon");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ActionIcon");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ActionIconToolTip");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("IsClickEnabled");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ContentAlignment");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("IsActionIconVisible");
                    //End Xaml CommunityToolkit.WinUI.Controls.SettingsCard
                    break;
                case 39:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 40:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 41:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 42:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("System.Enum"));
                    // Begin Xaml CommunityToolkit.WinUI.Controls.ContentAlignment
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_42_ContentAlignment;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Right", global::CommunityToolkit.WinUI.Controls.ContentAlignment.Right);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Left", global::CommunityToolkit.WinUI.Controls.ContentAlignment.Left);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Vertical", global::CommunityToolkit.WinUI.Controls.ContentAlignment.Vertical);
                    //End Xaml CommunityToolkit.WinUI.Controls.ContentAlignment
                    break;
                case 43:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_43_DeveloperToolsPage;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_43_DeveloperToolsPage;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ViewModel");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsLocalType();
                    break;
                case 44:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Object"));
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_44_DeveloperToolsPageViewModel;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsReturnTypeStub();
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsLocalType();
                    break;
                case 45:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_45_DeviceApplicationView;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_45_DeviceApplicationView;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("Message");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsLocalType();
                    break;
                case 46:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_46_ForceSyncView;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_46_ForceSyncView;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsLocalType();
                    break;
                case 47:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.RadioButtons
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_47_RadioButtons;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_47_RadioButtons;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetContentPropertyName("Microsoft.UI.Xaml.Controls.RadioButtons.Items");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("Items");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("SelectedIndex");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("Header");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("HeaderTemplate");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ItemTemplate");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ItemsSource");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("MaxColumns");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("SelectedItem");
                    //End Xaml Microsoft.UI.Xaml.Controls.RadioButtons
                    break;
                case 48:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 49:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType, null);
                    // Begin Xaml System.Collections.Generic.IList<object>
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_49_IList;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).CollectionAdd = VectorAdd_49_IList;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsReturnTypeStub();
                    //End Xaml System.Collections.Generic.IList<object>
                    break;
                case 50:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 51:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 52:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.FrameworkElement"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.ItemsRepeater
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_52_ItemsRepeater;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_52_ItemsRepeater;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetContentPropertyName("Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemTemplate");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ItemTemplate");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("Layout");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("Background");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("HorizontalCacheLength");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ItemTransitionProvider");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ItemsSource");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ItemsSourceView");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("VerticalCacheLength");
                    //End Xaml Microsoft.UI.Xaml.Controls.ItemsRepeater
                    break;
                case 53:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.Layout
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_53_Layout;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("IndexBasedLayoutOrientation");
                    //End Xaml Microsoft.UI.Xaml.Controls.Layout
                    break;
                case 54:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 55:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 56:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Object"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_56_ItemCollectionTransitionProvider;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsReturnTypeStub();
                    //End Xaml Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider
                    break;
                case 57:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Object"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.ItemsSourceView
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_57_ItemsSourceView;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsReturnTypeStub();
                    //End Xaml Microsoft.UI.Xaml.Controls.ItemsSourceView
                    break;
                case 58:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.VirtualizingLayout"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.StackLayout
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_58_StackLayout;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_58_StackLayout;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("Spacing");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("Orientation");
                    //End Xaml Microsoft.UI.Xaml.Controls.StackLayout
                    break;
                case 59:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Layout"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.VirtualizingLayout
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_59_VirtualizingLayout;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_59_VirtualizingLayout;
                    //End Xaml Microsoft.UI.Xaml.Controls.VirtualizingLayout
                    break;
                case 60:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 61:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("System.Enum"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_61_IndexBasedLayoutOrientation;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("None", global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation.None);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("TopToBottom", global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation.TopToBottom);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("LeftToRight", global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation.LeftToRight);
                    //End Xaml Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation
                    break;
                case 62:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_62_ShellView;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_62_ShellView;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsLocalType();
                    break;
                case 63:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_63_MainWindow;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_63_MainWindow;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsLocalType();
                    break;
                case 64:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 65:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_65_NotificationListPage;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_65_NotificationListPage;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsLocalType();
                    break;
                case 66:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    // Begin Xaml CommunityToolkit.WinUI.Controls.SettingsExpander
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_66_SettingsExpander;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_66_SettingsExpander;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetContentPropertyName("CommunityToolkit.WinUI.Controls.SettingsExpander.Content");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("Content");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("Header");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("Description");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("Items");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ItemsSource");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ItemTemplate");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ItemContainerStyleSelector");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("HeaderIcon");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ItemsHeader");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ItemsFooter");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("IsExpanded");
                    //End Xaml CommunityToolkit.WinUI.Controls.SettingsExpander
                    break;
                case 67:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 68:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_68_ProxySettingsView;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_68_ProxySettingsView;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsLocalType();
                    break;
                case 69:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Primitives.RangeBase"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.ProgressBar
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_69_ProgressBar;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_69_ProgressBar;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ShowPaused");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ShowError");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("IsIndeterminate");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("TemplateSettings");
                    //End Xaml Microsoft.UI.Xaml.Controls.ProgressBar
                    break;
                case 70:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 71:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_71_ProgressBarTemplateSettings;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsReturnTypeStub();
                    //End Xaml Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings
                    break;
                case 72:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.TreeView
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_72_TreeView;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_72_TreeView;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("SelectionMode");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ItemsSource");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ItemTemplate");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("CanDragItems");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("CanReorderItems");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ItemContainerStyle");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ItemContainerStyleSelector");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ItemContainerTransitions");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ItemTemplateSelector");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("RootNodes");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("SelectedItem");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("SelectedItems");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("SelectedNode");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("SelectedNodes");
                    //End Xaml Microsoft.UI.Xaml.Controls.TreeView
                    break;
                case 73:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("System.Enum"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.TreeViewSelectionMode
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_73_TreeViewSelectionMode;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("None", global::Microsoft.UI.Xaml.Controls.TreeViewSelectionMode.None);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Single", global::Microsoft.UI.Xaml.Controls.TreeViewSelectionMode.Single);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Multiple", global::Microsoft.UI.Xaml.Controls.TreeViewSelectionMode.Multiple);
                    //End Xaml Microsoft.UI.Xaml.Controls.TreeViewSelectionMode
                    break;
                case 74:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 75:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 76:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 77:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType, null);
                    // Begin Xaml System.Collections.Generic.IList<object>
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_77_IList;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).CollectionAdd = VectorAdd_77_IList;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsReturnTypeStub();
                    //End Xaml System.Collections.Generic.IList<object>
                    break;
                case 78:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.TreeViewNode
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_78_TreeViewNode;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_78_TreeViewNode;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("Children");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("Content");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("Depth");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("HasChildren");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("HasUnrealizedChildren");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("IsExpanded");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("Parent");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsBindable();
                    //End Xaml Microsoft.UI.Xaml.Controls.TreeViewNode
                    break;
                case 79:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_79_SendLogView;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_79_SendLogView;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsLocalType();
                    break;
                case 80:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.ScrollView
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_80_ScrollView;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_80_ScrollView;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetContentPropertyName("Microsoft.UI.Xaml.Controls.ScrollView.Content");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("Content");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ComputedHorizontalScrollBarVisibility");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ComputedHorizontalScrollMode");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ComputedVerticalScrollBarVisibility");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ComputedVerticalScrollMode");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ContentOrientation");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("CurrentAnchor");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ExpressionAnimationSources");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ExtentHeight");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ExtentWidth");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("HorizontalAnchorRatio");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("HorizontalOffset");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("HorizontalScrollBarVisibility");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("HorizontalScrollChainMode");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("HorizontalScrollMode");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("HorizontalScrollRailMode");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("IgnoredInputKinds");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("MaxZoomFactor");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("MinZoomFactor");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ScrollPresenter");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ScrollableHeight");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ScrollableWidth");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("State");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("VerticalAnchorRatio");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("VerticalOffset");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("VerticalScrollBarVisibility");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("VerticalScrollChainMode");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("VerticalScrollMode");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("VerticalScrollRailMode");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ViewportHeight");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ViewportWidth");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ZoomChainMode");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ZoomFactor");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ZoomMode");
                    //End Xaml Microsoft.UI.Xaml.Controls.ScrollView
                    break;
                case 81:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 82:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("System.Enum"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.ScrollingScrollMode
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_82_ScrollingScrollMode;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Enabled", global::Microsoft.UI.Xaml.Controls.ScrollingScrollMode.Enabled);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Disabled", global::Microsoft.UI.Xaml.Controls.ScrollingScrollMode.Disabled);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Auto", global::Microsoft.UI.Xaml.Controls.ScrollingScrollMode.Auto);
                    //End Xaml Microsoft.UI.Xaml.Controls.ScrollingScrollMode
                    break;
                case 83:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("System.Enum"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.ScrollingContentOrientation
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_83_ScrollingContentOrientation;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Vertical", global::Microsoft.UI.Xaml.Controls.ScrollingContentOrientation.Vertical);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Horizontal", global::Microsoft.UI.Xaml.Controls.ScrollingContentOrientation.Horizontal);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("None", global::Microsoft.UI.Xaml.Controls.ScrollingContentOrientation.None);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Both", global::Microsoft.UI.Xaml.Controls.ScrollingContentOrientation.Both);
                    //End Xaml Microsoft.UI.Xaml.Controls.ScrollingContentOrientation
                    break;
                case 84:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Microsoft.UI.Composition.CompositionObject"));
                    // Begin Xaml Microsoft.UI.Composition.CompositionPropertySet
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_84_CompositionPropertySet;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsReturnTypeStub();
                    //End Xaml Microsoft.UI.Composition.CompositionPropertySet
                    break;
                case 85:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Object"));
                    // Begin Xaml Microsoft.UI.Composition.CompositionObject
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_85_CompositionObject;
                    //End Xaml Microsoft.UI.Composition.CompositionObject
                    break;
                case 86:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("System.Enum"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.ScrollingScrollBarVisibility
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_86_ScrollingScrollBarVisibility;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Auto", global::Microsoft.UI.Xaml.Controls.ScrollingScrollBarVisibility.Auto);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Visible", global::Microsoft.UI.Xaml.Controls.ScrollingScrollBarVisibility.Visible);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Hidden", global::Microsoft.UI.Xaml.Controls.ScrollingScrollBarVisibility.Hidden);
                    //End Xaml Microsoft.UI.Xaml.Controls.ScrollingScrollBarVisibility
                    break;
                case 87:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("System.Enum"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.ScrollingChainMode
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_87_ScrollingChainMode;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Auto", global::Microsoft.UI.Xaml.Controls.ScrollingChainMode.Auto);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Always", global::Microsoft.UI.Xaml.Controls.ScrollingChainMode.Always);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Never", global::Microsoft.UI.Xaml.Controls.ScrollingChainMode.Never);
                    //End Xaml Microsoft.UI.Xaml.Controls.ScrollingChainMode
                    break;
                case 88:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("System.Enum"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.ScrollingRailMode
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_88_ScrollingRailMode;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Enabled", global::Microsoft.UI.Xaml.Controls.ScrollingRailMode.Enabled);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Disabled", global::Microsoft.UI.Xaml.Controls.ScrollingRailMode.Disabled);
                    //End Xaml Microsoft.UI.Xaml.Controls.ScrollingRailMode
                    break;
                case 89:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("System.Enum"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.ScrollingInputKinds
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_89_ScrollingInputKinds;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("None", global::Microsoft.UI.Xaml.Controls.ScrollingInputKinds.None);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Touch", global::Microsoft.UI.Xaml.Controls.ScrollingInputKinds.Touch);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Pen", global::Microsoft.UI.Xaml.Controls.ScrollingInputKinds.Pen);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("MouseWheel", global::Microsoft.UI.Xaml.Controls.ScrollingInputKinds.MouseWheel);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Keyboard", global::Microsoft.UI.Xaml.Controls.ScrollingInputKinds.Keyboard);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Gamepad", global::Microsoft.UI.Xaml.Controls.ScrollingInputKinds.Gamepad);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("All", global::Microsoft.UI.Xaml.Controls.ScrollingInputKinds.All);
                    //End Xaml Microsoft.UI.Xaml.Controls.ScrollingInputKinds
                    break;
                case 90:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.FrameworkElement"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_90_ScrollPresenter;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetContentPropertyName("Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter.Content");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("Content");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsReturnTypeStub();
                    //End Xaml Microsoft.UI.Xaml.Controls.Primitives.ScrollPresenter
                    break;
                case 91:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("System.Enum"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.ScrollingInteractionState
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_91_ScrollingInteractionState;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Idle", global::Microsoft.UI.Xaml.Controls.ScrollingInteractionState.Idle);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Interaction", global::Microsoft.UI.Xaml.Controls.ScrollingInteractionState.Interaction);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Inertia", global::Microsoft.UI.Xaml.Controls.ScrollingInteractionState.Inertia);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Animation", global::Microsoft.UI.Xaml.Controls.ScrollingInteractionState.Animation);
                    //End Xaml Microsoft.UI.Xaml.Controls.ScrollingInteractionState
                    break;
                case 92:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 93:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("System.Enum"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.ScrollingZoomMode
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_93_ScrollingZoomMode;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Enabled", global::Microsoft.UI.Xaml.Controls.ScrollingZoomMode.Enabled);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Disabled", global::Microsoft.UI.Xaml.Controls.ScrollingZoomMode.Disabled);
                    //End Xaml Microsoft.UI.Xaml.Controls.ScrollingZoomMode
                    break;
                case 94:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_94_SettingsPage;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_94_SettingsPage;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ViewModel");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsLocalType();
                    break;
                case 95:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Object"));
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_95_SettingsPageViewModel;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsReturnTypeStub();
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsLocalType();
                    break;
                case 96:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.NavigationView
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_96_NavigationView;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_96_NavigationView;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("IsBackButtonVisible");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("IsSettingsVisible");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("PaneDisplayMode");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("IsPaneToggleButtonVisible");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("SelectedItem");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("MenuItemsSource");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("AlwaysShowHeader");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("AutoSuggestBox");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("CompactModeThresholdWidth");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("CompactPaneLength");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ContentOverlay");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("DisplayMode");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ExpandedModeThresholdWidth");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("FooterMenuItems");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("FooterMenuItemsSource");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("Header");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("HeaderTemplate");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("IsBackEnabled");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("IsPaneOpen");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("IsPaneVisible");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("IsTitleBarAutoPaddingEnabled");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("MenuItemContainerStyle");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("MenuItemContainerStyleSelector");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("MenuItemTemplate");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("MenuItemTemplateSelector");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("MenuItems");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("OpenPaneLength");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("OverflowLabelMode");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("PaneCustomContent");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("PaneFooter");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("PaneHeader");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("PaneTitle");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("PaneToggleButtonStyle");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("SelectionFollowsFocus");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("SettingsItem");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ShoulderNavigationEnabled");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("TemplateSettings");
                    //End Xaml Microsoft.UI.Xaml.Controls.NavigationView
                    break;
                case 97:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("System.Enum"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_97_NavigationViewBackButtonVisible;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Collapsed", global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Collapsed);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Visible", global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Visible);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Auto", global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Auto);
                    //End Xaml Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible
                    break;
                case 98:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("System.Enum"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_98_NavigationViewPaneDisplayMode;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Auto", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Auto);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Left", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Left);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Top", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Top);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("LeftCompact", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.LeftCompact);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("LeftMinimal", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.LeftMinimal);
                    //End Xaml Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode
                    break;
                case 99:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 100:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("System.Enum"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_100_NavigationViewDisplayMode;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Minimal", global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Minimal);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Compact", global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Compact);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Expanded", global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Expanded);
                    //End Xaml Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode
                    break;
                case 101:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("System.Enum"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_101_NavigationViewOverflowLabelMode;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("MoreLabel", global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode.MoreLabel);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("NoLabel", global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode.NoLabel);
                    //End Xaml Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode
                    break;
                case 102:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("System.Enum"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_102_NavigationViewSelectionFollowsFocus;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Disabled", global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus.Disabled);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Enabled", global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus.Enabled);
                    //End Xaml Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus
                    break;
                case 103:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("System.Enum"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_103_NavigationViewShoulderNavigationEnabled;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("WhenSelectionFollowsFocus", global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.WhenSelectionFollowsFocus);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Always", global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.Always);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Never", global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.Never);
                    //End Xaml Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled
                    break;
                case 104:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_104_NavigationViewTemplateSettings;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsReturnTypeStub();
                    //End Xaml Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings
                    break;
                case 105:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.ProgressRing
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_105_ProgressRing;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_105_ProgressRing;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("IsActive");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("IsIndeterminate");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("Maximum");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("Minimum");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("TemplateSettings");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("Value");
                    //End Xaml Microsoft.UI.Xaml.Controls.ProgressRing
                    break;
                case 106:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_106_ProgressRingTemplateSettings;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsReturnTypeStub();
                    //End Xaml Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings
                    break;
                case 107:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.InfoBar
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_107_InfoBar;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_107_InfoBar;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetContentPropertyName("Microsoft.UI.Xaml.Controls.InfoBar.Content");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("Content");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("Severity");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("IsClosable");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("IsOpen");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("Title");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("Message");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ActionButton");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("CloseButtonCommand");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("CloseButtonCommandParameter");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("CloseButtonStyle");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ContentTemplate");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("IconSource");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("IsIconVisible");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("TemplateSettings");
                    //End Xaml Microsoft.UI.Xaml.Controls.InfoBar
                    break;
                case 108:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("System.Enum"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.InfoBarSeverity
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_108_InfoBarSeverity;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Informational", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Informational);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Success", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Success);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Warning", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Warning);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("Error", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Error);
                    //End Xaml Microsoft.UI.Xaml.Controls.InfoBarSeverity
                    break;
                case 109:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    break;
                case 110:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    // Begin Xaml Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_110_InfoBarTemplateSettings;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsReturnTypeStub();
                    //End Xaml Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings
                    break;
                case 111:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_111_SplashPage;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_111_SplashPage;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ViewModel");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsLocalType();
                    break;
                case 112:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Object"));
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_112_SplashPageViewModel;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsReturnTypeStub();
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsLocalType();
                    break;
                case 113:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_113_SplashWindow;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_113_SplashWindow;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("ViewModel");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsLocalType();
                    break;
                case 114:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Object"));
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_114_SplashWindowViewModel;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsReturnTypeStub();
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsLocalType();
                    break;
                case 115:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_115_TwoFactorInputView;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_115_TwoFactorInputView;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("TotpCode");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("RecoveryCode");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddMemberName("TwoFactorType");
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsLocalType();
                    break;
                case 116:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("System.Enum"));
                    // Begin Xaml DriveV4.Core.TwoFactorType
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_116_TwoFactorType;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("TotpCode", global::DriveV4.Core.TwoFactorType.TotpCode);
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).AddEnumValue("RecoveryCode", global::DriveV4.Core.TwoFactorType.RecoveryCode);
                    //End Xaml DriveV4.Core.TwoFactorType
                    break;
                case 117:
                    returnValue = new global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType(this, typeName, userType,
                                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).Activator = Activate_117_UpdateNodesPage;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).StaticInitializer = StaticInitializer_117_UpdateNodesPage;
                    ((global::DriveV4.DriveV4_XamlTypeInfo.XamlUserType)returnValue).SetIsLocalType();
                    break;
            }
            return returnValue;
        }
    }
}

#pragma warning restore 1591
