namespace callback.ZenteVan.Core.WindowsPropertySystem
{
    public static partial class System
    {
        /// <summary>
        /// System.Devices properties gives information about devices connected to a system
        /// </summary>
        public static partial class Devices
        {
            /// <summary>
            /// System.Devices.Notifications properties is for display of notifiaction in the device stage UI
            /// </summary>
            public static partial class Notifications
            {
                /// <summary>
                /// System.Devices.Notifications.MissedCall status.    Represents notifications of missed voice calls    
                /// </summary>
                public static PropertyKey MissedCall { get { return new PropertyKey(new global::System.Guid("6614ef48-4efe-4424-9eda-c79f404edf3e"), 2); } }

                /// <summary>
                /// System.Devices.Notifications.NewMessage status.    Represents notifications of pending (and unread) SMS text-message   
                /// </summary>
                public static PropertyKey NewMessage { get { return new PropertyKey(new global::System.Guid("2be9260a-2012-4742-a555-f41b638b7dcb"), 2); } }

                /// <summary>
                /// System.Devices.Notifications.NewVoicemail status.    Represents notifications of voicemail    
                /// </summary>
                public static PropertyKey NewVoicemail { get { return new PropertyKey(new global::System.Guid("59569556-0a08-4212-95b9-fae2ad6413db"), 2); } }

                /// <summary>
                /// System.Devices.Notifications.StorageFull status.    Represents notifications of storage is full    
                /// </summary>
                public static PropertyKey StorageFull { get { return new PropertyKey(new global::System.Guid("a0e00ee1-f0c7-4d41-b8e7-26a7bd8d38b0"), 2); } }

                /// <summary>
                /// System.Devices.Notifications.StorageFullLinkText Link text Use this property to communicate to the UI the link text for the notification.  
                /// </summary>
                public static PropertyKey StorageFullLinkText { get { return new PropertyKey(new global::System.Guid("a0e00ee1-f0c7-4d41-b8e7-26a7bd8d38b0"), 3); } }
            }

            /// <summary>
            /// System.Devices.Panel device stage panel (panel) is an area on the device stage UI used to display progress information    
            /// </summary>
            public static class Panel
            {
                /// <summary>
                /// System.Devices.Panel.PanelGroup Group the panel belongs to    
                /// </summary>
                public static PropertyKey PanelGroup { get { return new PropertyKey(new global::System.Guid("8dbc9c86-97a9-4bff-9bc6-bfe95d3e6dad"), 3); } }

                /// <summary>
                /// System.Devices.Panel.PanelId ID of the panel    
                /// </summary>
                public static PropertyKey PanelId { get { return new PropertyKey(new global::System.Guid("8dbc9c86-97a9-4bff-9bc6-bfe95d3e6dad"), 2); } }
            }

            /// <summary>
            /// System.Devices.PhoneLineTransportDevice Carrier PhoneLine Transport Device    
            /// </summary>
            public static class PhoneLineTransportDevice
            {
                /// <summary>
                /// System.Devices.PhoneLineTransportDevice.Connected    
                /// </summary>
                public static PropertyKey Connected { get { return new PropertyKey(new global::System.Guid("aecf2fe8-1d00-4fee-8a6d-a70d719b772b"), 2); } }
            }

            /// <summary>
            /// System.Devices.SmartCards properties describes smart cards connected to a system
            /// </summary>
            public static class SmartCards
            {
                /// <summary>
                /// System.Devices.SmartCards.ReaderKind    
                /// </summary>
                public static PropertyKey ReaderKind { get { return new PropertyKey(new global::System.Guid("d6b5b883-18bd-4b4d-b2ec-9e38affeda82"), 2); } }
            }

            /// <summary>
            /// System.Devices.WiFi a Wi-Fi Device    
            /// </summary>
            public static class WiFi
            {
                /// <summary>
                /// System.Devices.WiFi.InterfaceGuid    
                /// </summary>
                public static PropertyKey InterfaceGuid { get { return new PropertyKey(new global::System.Guid("ef1167eb-cbfc-4341-a568-a7c91a68982c"), 2); } }
            }

            /// <summary>
            /// System.Devices.WiFiDirect properties can be used to access a Wi-Fi direct device information    
            /// </summary>
            public static class WiFiDirect
            {
                /// <summary>
                /// System.Devices.WiFiDirect.DeviceAddress Wi-Fi Direct Device address    
                /// </summary>
                public static PropertyKey DeviceAddress { get { return new PropertyKey(new global::System.Guid("1506935d-e3e7-450f-8637-82233ebe5f6e"), 13); } }

                /// <summary>
                /// System.Devices.WiFiDirect.GroupId GO ID    
                /// </summary>
                public static PropertyKey GroupId { get { return new PropertyKey(new global::System.Guid("1506935d-e3e7-450f-8637-82233ebe5f6e"), 4); } }

                /// <summary>
                /// System.Devices.WiFiDirect.InformationElements Information Elements    
                /// </summary>
                public static PropertyKey InformationElements { get { return new PropertyKey(new global::System.Guid("1506935d-e3e7-450f-8637-82233ebe5f6e"), 12); } }

                /// <summary>
                /// System.Devices.WiFiDirect.InterfaceAddress Interface address    
                /// </summary>
                public static PropertyKey InterfaceAddress { get { return new PropertyKey(new global::System.Guid("1506935d-e3e7-450f-8637-82233ebe5f6e"), 2); } }

                /// <summary>
                /// System.Devices.WiFiDirect.InterfaceGuid Wi-Fi Direct Interface GUID    
                /// </summary>
                public static PropertyKey InterfaceGuid { get { return new PropertyKey(new global::System.Guid("1506935d-e3e7-450f-8637-82233ebe5f6e"), 3); } }

                /// <summary>
                /// System.Devices.WiFiDirect.IsConnected Wi-Fi direct device is connected    
                /// </summary>
                public static PropertyKey IsConnected { get { return new PropertyKey(new global::System.Guid("1506935d-e3e7-450f-8637-82233ebe5f6e"), 5); } }

                /// <summary>
                /// System.Devices.WiFiDirect.IsLegacyDevice Wi-Fi Direct device is a legacy device    
                /// </summary>
                public static PropertyKey IsLegacyDevice { get { return new PropertyKey(new global::System.Guid("1506935d-e3e7-450f-8637-82233ebe5f6e"), 7); } }

                /// <summary>
                /// System.Devices.WiFiDirect.IsMiracastLcpSupported Is miracast lcp supported    
                /// </summary>
                public static PropertyKey IsMiracastLcpSupported { get { return new PropertyKey(new global::System.Guid("1506935d-e3e7-450f-8637-82233ebe5f6e"), 9); } }

                /// <summary>
                /// System.Devices.WiFiDirect.IsVisible Wi-Fi Direct device is visible    
                /// </summary>
                public static PropertyKey IsVisible { get { return new PropertyKey(new global::System.Guid("1506935d-e3e7-450f-8637-82233ebe5f6e"), 6); } }

                /// <summary>
                /// System.Devices.WiFiDirect.MiracastVersion Miracast version    
                /// </summary>
                public static PropertyKey MiracastVersion { get { return new PropertyKey(new global::System.Guid("1506935d-e3e7-450f-8637-82233ebe5f6e"), 8); } }

                /// <summary>
                /// System.Devices.WiFiDirect.Services Supported services    
                /// </summary>
                public static PropertyKey Services { get { return new PropertyKey(new global::System.Guid("1506935d-e3e7-450f-8637-82233ebe5f6e"), 10); } }

                /// <summary>
                /// System.Devices.WiFiDirect.SupportedChannelList Supported channel list    
                /// </summary>
                public static PropertyKey SupportedChannelList { get { return new PropertyKey(new global::System.Guid("1506935d-e3e7-450f-8637-82233ebe5f6e"), 11); } }
            }

            /// <summary>
            /// System.Devices.WiFiDirectServices properties can be used to access a Wi-Fi direct device supported services    
            /// </summary>
            public static class WiFiDirectServices
            {
                /// <summary>
                /// System.Devices.WiFiDirectServices.AdvertisementId Advertisement ID    
                /// </summary>
                public static PropertyKey AdvertisementId { get { return new PropertyKey(new global::System.Guid("31b37743-7c5e-4005-93e6-e953f92b82e9"), 5); } }

                /// <summary>
                /// System.Devices.WiFiDirectServices.RequestServiceInformation Request Service info    
                /// </summary>
                public static PropertyKey RequestServiceInformation { get { return new PropertyKey(new global::System.Guid("31b37743-7c5e-4005-93e6-e953f92b82e9"), 7); } }

                /// <summary>
                /// System.Devices.WiFiDirectServices.ServiceAddress Service address    
                /// </summary>
                public static PropertyKey ServiceAddress { get { return new PropertyKey(new global::System.Guid("31b37743-7c5e-4005-93e6-e953f92b82e9"), 2); } }

                /// <summary>
                /// System.Devices.WiFiDirectServices.ServiceConfigMethods Service CONFIG methods    
                /// </summary>
                public static PropertyKey ServiceConfigMethods { get { return new PropertyKey(new global::System.Guid("31b37743-7c5e-4005-93e6-e953f92b82e9"), 6); } }

                /// <summary>
                /// System.Devices.WiFiDirectServices.ServiceInformation Service info    
                /// </summary>
                public static PropertyKey ServiceInformation { get { return new PropertyKey(new global::System.Guid("31b37743-7c5e-4005-93e6-e953f92b82e9"), 4); } }

                /// <summary>
                /// System.Devices.WiFiDirectServices.ServiceName Service name    
                /// </summary>
                public static PropertyKey ServiceName { get { return new PropertyKey(new global::System.Guid("31b37743-7c5e-4005-93e6-e953f92b82e9"), 3); } }
            }

            /// <summary>
            /// System.Devices.Wwan a Wireless Wan Device    
            /// </summary>
            public static class Wwan
            {
                /// <summary>
                /// System.Devices.Wwan.InterfaceGuid    
                /// </summary>
                public static PropertyKey InterfaceGuid { get { return new PropertyKey(new global::System.Guid("ff1167eb-cbfc-4341-a568-a7c91a68982c"), 2); } }
            }
        }

        /// <summary>
        /// The System.Document properties combine both system properties and properties for summarizing documents.    
        /// </summary>
        public static class Document
        {
            /// <summary>
            /// System.Document.ByteCount VT_UI4    
            /// </summary>
            public static PropertyKey ByteCount { get { return new PropertyKey(new global::System.Guid("d5cdd502-2e9c-101b-9397-08002b2cf9ae"), 4); } }

            /// <summary>
            /// System.Document.CharacterCount Type: VT_I4    
            /// </summary>
            public static PropertyKey CharacterCount { get { return new PropertyKey(new global::System.Guid("f29f85e0-4ff9-1068-ab91-08002b27b3d9"), 16); } }

            /// <summary>
            /// System.Document.ClientID    
            /// </summary>
            public static PropertyKey ClientID { get { return new PropertyKey(new global::System.Guid("276d7bb0-5b34-4fb0-aa4b-158ed12a1809"), 100); } }

            /// <summary>
            /// System.Document.Contributor    
            /// </summary>
            public static PropertyKey Contributor { get { return new PropertyKey(new global::System.Guid("f334115e-da1b-4509-9b3d-119504dc7abb"), 100); } }

            /// <summary>
            /// System.Document.DateCreated    
            /// </summary>
            public static PropertyKey DateCreated { get { return new PropertyKey(new global::System.Guid("f29f85e0-4ff9-1068-ab91-08002b27b3d9"), 12); } }

            /// <summary>
            /// System.Document.DatePrinted    
            /// </summary>
            public static PropertyKey DatePrinted { get { return new PropertyKey(new global::System.Guid("f29f85e0-4ff9-1068-ab91-08002b27b3d9"), 11); } }

            /// <summary>
            /// System.Document.DateSaved    
            /// </summary>
            public static PropertyKey DateSaved { get { return new PropertyKey(new global::System.Guid("f29f85e0-4ff9-1068-ab91-08002b27b3d9"), 13); } }

            /// <summary>
            /// System.Document.Division    
            /// </summary>
            public static PropertyKey Division { get { return new PropertyKey(new global::System.Guid("1e005ee6-bf27-428b-b01c-79676acd2870"), 100); } }

            /// <summary>
            /// System.Document.DocumentID    
            /// </summary>
            public static PropertyKey DocumentID { get { return new PropertyKey(new global::System.Guid("e08805c8-e395-40df-80d2-54f0d6c43154"), 100); } }

            /// <summary>
            /// System.Document.HiddenSlideCount    
            /// </summary>
            public static PropertyKey HiddenSlideCount { get { return new PropertyKey(new global::System.Guid("d5cdd502-2e9c-101b-9397-08002b2cf9ae"), 9); } }

            /// <summary>
            /// System.Document.LastAuthor    
            /// </summary>
            public static PropertyKey LastAuthor { get { return new PropertyKey(new global::System.Guid("f29f85e0-4ff9-1068-ab91-08002b27b3d9"), 8); } }

            /// <summary>
            /// System.Document.LineCount    
            /// </summary>
            public static PropertyKey LineCount { get { return new PropertyKey(new global::System.Guid("d5cdd502-2e9c-101b-9397-08002b2cf9ae"), 5); } }

            /// <summary>
            /// System.Document.LinksDirty    
            /// </summary>
            public static PropertyKey LinksDirty { get { return new PropertyKey(new global::System.Guid("d5cdd502-2e9c-101b-9397-08002b2cf9ae"), 16); } }

            /// <summary>
            /// System.Document.Manager    
            /// </summary>
            public static PropertyKey Manager { get { return new PropertyKey(new global::System.Guid("d5cdd502-2e9c-101b-9397-08002b2cf9ae"), 14); } }

            /// <summary>
            /// System.Document.MultimediaClipCount    
            /// </summary>
            public static PropertyKey MultimediaClipCount { get { return new PropertyKey(new global::System.Guid("d5cdd502-2e9c-101b-9397-08002b2cf9ae"), 10); } }

            /// <summary>
            /// System.Document.NoteCount    
            /// </summary>
            public static PropertyKey NoteCount { get { return new PropertyKey(new global::System.Guid("d5cdd502-2e9c-101b-9397-08002b2cf9ae"), 8); } }

            /// <summary>
            /// System.Document.PageCount    
            /// </summary>
            public static PropertyKey PageCount { get { return new PropertyKey(new global::System.Guid("f29f85e0-4ff9-1068-ab91-08002b27b3d9"), 14); } }

            /// <summary>
            /// System.Document.ParagraphCount    
            /// </summary>
            public static PropertyKey ParagraphCount { get { return new PropertyKey(new global::System.Guid("d5cdd502-2e9c-101b-9397-08002b2cf9ae"), 6); } }

            /// <summary>
            /// System.Document.PresentationFormat    
            /// </summary>
            public static PropertyKey PresentationFormat { get { return new PropertyKey(new global::System.Guid("d5cdd502-2e9c-101b-9397-08002b2cf9ae"), 3); } }

            /// <summary>
            /// System.Document.RevisionNumber    
            /// </summary>
            public static PropertyKey RevisionNumber { get { return new PropertyKey(new global::System.Guid("f29f85e0-4ff9-1068-ab91-08002b27b3d9"), 9); } }

            /// <summary>
            /// System.Document.Scale    
            /// </summary>
            public static PropertyKey Scale { get { return new PropertyKey(new global::System.Guid("d5cdd502-2e9c-101b-9397-08002b2cf9ae"), 11); } }

            /// <summary>
            /// System.Document.Security    
            /// </summary>
            public static PropertyKey Security { get { return new PropertyKey(new global::System.Guid("f29f85e0-4ff9-1068-ab91-08002b27b3d9"), 19); } }

            /// <summary>
            /// System.Document.SlideCount    
            /// </summary>
            public static PropertyKey SlideCount { get { return new PropertyKey(new global::System.Guid("d5cdd502-2e9c-101b-9397-08002b2cf9ae"), 7); } }

            /// <summary>
            /// System.Document.Template    
            /// </summary>
            public static PropertyKey Template { get { return new PropertyKey(new global::System.Guid("f29f85e0-4ff9-1068-ab91-08002b27b3d9"), 7); } }

            /// <summary>
            /// System.Document.TotalEditingTime    
            /// </summary>
            public static PropertyKey TotalEditingTime { get { return new PropertyKey(new global::System.Guid("f29f85e0-4ff9-1068-ab91-08002b27b3d9"), 10); } }

            /// <summary>
            /// System.Document.Version    
            /// </summary>
            public static PropertyKey Version { get { return new PropertyKey(new global::System.Guid("d5cdd502-2e9c-101b-9397-08002b2cf9ae"), 29); } }

            /// <summary>
            /// System.Document.WordCount    
            /// </summary>
            public static PropertyKey WordCount { get { return new PropertyKey(new global::System.Guid("f29f85e0-4ff9-1068-ab91-08002b27b3d9"), 15); } }
        }

        /// <summary>
        /// Certain file types such as ocx and dll can register themselves to integrate
        /// with the shell. These extension keys are used to create an entry in the registry under
        /// System\CurrentControlSet\Control\Filesystem\Extensions. Each ActiveX or Com Object that is
        /// registered through its proper channels will also get an entry there.
        /// </summary>
        public static class Extensions
        {
            /// <summary>
            /// System.Extensions.BlockedCount Represents the total number of times an activation of this object has been blocked by protection technology.    
            /// </summary>
            public static PropertyKey BlockedCount { get { return new PropertyKey(new global::System.Guid("3f5d9b45-5e9f-4d5c-8a5e-403181bf177b"), 5); } }

            /// <summary>
            /// System.Extensions.CLSID The category ID of this activeX object or com object    
            /// </summary>
            public static PropertyKey CLSID { get { return new PropertyKey(new global::System.Guid("3f5d9b45-5e9f-4d5c-8a5e-403181bf177b"), 6); } }

            /// <summary>
            /// System.Extensions.DateLastUsed Represents the last time this object got activated.    
            /// </summary>
            public static PropertyKey DateLastUsed { get { return new PropertyKey(new global::System.Guid("3f5d9b45-5e9f-4d5c-8a5e-403181bf177b"), 3); } }

            /// <summary>
            /// System.Extensions.FileName FileName string of the extension    
            /// </summary>
            public static PropertyKey FileName { get { return new PropertyKey(new global::System.Guid("3f5d9b45-5e9f-4d5c-8a5e-403181bf177b"), 10); } }

            /// <summary>
            /// System.Extensions.FilePath FilePath    
            /// </summary>
            public static PropertyKey FilePath { get { return new PropertyKey(new global::System.Guid("3f5d9b45-5e9f-4d5c-8a5e-403181bf177b"), 11); } }

            /// <summary>
            /// System.Extensions.Flags Flags    
            /// </summary>
            public static PropertyKey Flags { get { return new PropertyKey(new global::System.Guid("3f5d9b45-5e9f-4d5c-8a5e-403181bf177b"), 12); } }

            /// <summary>
            /// System.Extensions.Status Holds the CONFIGerability bits of this extension.    
            /// </summary>
            public static PropertyKey Status { get { return new PropertyKey(new global::System.Guid("3f5d9b45-5e9f-4d5c-8a5e-403181bf177b"), 7); } }

            /// <summary>
            /// System.Extensions.Suspect true if Microsoft does not know then onject, and hence it will prompt a warning before loading these objects.    
            /// </summary>
            public static PropertyKey Suspect { get { return new PropertyKey(new global::System.Guid("3f5d9b45-5e9f-4d5c-8a5e-403181bf177b"), 9); } }

            /// <summary>
            /// System.Extensions.Type Type of this extension.    
            /// </summary>
            public static PropertyKey Type { get { return new PropertyKey(new global::System.Guid("3f5d9b45-5e9f-4d5c-8a5e-403181bf177b"), 2); } }

            /// <summary>
            /// System.Extensions.UsedCount Represents the total number of times this object has been activated.    
            /// </summary>
            public static PropertyKey UsedCount { get { return new PropertyKey(new global::System.Guid("3f5d9b45-5e9f-4d5c-8a5e-403181bf177b"), 4); } }
        }

        /// <summary>
        /// System.Fonts   
        /// </summary>
        public static class Fonts
        {
            /// <summary>
            /// System.Fonts.ActiveStatus Indicates whether the given font file path is currently in the list of activated font paths.    
            /// </summary>
            public static PropertyKey ActiveStatus { get { return new PropertyKey(new global::System.Guid("d6cf9145-d365-471b-bcb8-f0b4a96b891c"), 100); } }

            /// <summary>
            /// System.Fonts.Category Indicates the category of the font specified, e.g. "Dingbats" or "Armenian serif".    
            /// </summary>
            public static PropertyKey Category { get { return new PropertyKey(new global::System.Guid("4b486401-5468-4381-9b5a-42df4cb49f53"), 100); } }

            /// <summary>
            /// System.Fonts.CollectionName Indicates the name of the font collection containing the given font.    
            /// </summary>
            public static PropertyKey CollectionName { get { return new PropertyKey(new global::System.Guid("f3aecac4-5b8d-436a-ad0c-64ab194fdaf3"), 100); } }

            /// <summary>
            /// System.Fonts.Description Indicates the description of the font specified, e.g. "opentype font...".    
            /// </summary>
            public static PropertyKey Description { get { return new PropertyKey(new global::System.Guid("3d658d4d-bc38-464a-b555-418d554a8df8"), 100); } }

            /// <summary>
            /// System.Fonts.DesignedFor Indicates the list of languages or scripts that the font designer(s) indended the font to be used with, e.g. "Latin, Cyrillic, Hebrew".    
            /// </summary>
            public static PropertyKey DesignedFor { get { return new PropertyKey(new global::System.Guid("5741cf9c-56fe-485b-8901-4786449e188d"), 100); } }

            /// <summary>
            /// System.Fonts.FamilyName Returns the family name of this font, e.g. "segoe ui bold".    
            /// </summary>
            public static PropertyKey FamilyName { get { return new PropertyKey(new global::System.Guid("de9e220b-41d4-4690-8b6b-3d89e231eef1"), 100); } }

            /// <summary>
            /// System.Fonts.FileNames The file path or file name of the font.    
            /// </summary>
            public static PropertyKey FileNames { get { return new PropertyKey(new global::System.Guid("4530d076-b598-4a81-8813-9b11286ef6ea"), 7); } }

            /// <summary>
            /// System.Fonts.FontEmbeddability The embeddability of the font, e.g. "Restricted License embedding".    
            /// </summary>
            public static PropertyKey FontEmbeddability { get { return new PropertyKey(new global::System.Guid("4530d076-b598-4a81-8813-9b11286ef6ea"), 2); } }

            /// <summary>
            /// System.Fonts.Styles The style(s) of the font specified, e.g. "Italic, Oblique".    
            /// </summary>
            public static PropertyKey Styles { get { return new PropertyKey(new global::System.Guid("596fd41b-af9b-4ba8-9b49-33b16f16678c"), 100); } }

            /// <summary>
            /// System.Fonts.Type The technology, e.g. PostScript, TrueType or Multiple Master, that the given font uses.    
            /// </summary>
            public static PropertyKey Type { get { return new PropertyKey(new global::System.Guid("4530d076-b598-4a81-8813-9b11286ef6ea"), 5); } }

            /// <summary>
            /// System.Fonts.Vendors Font vendors    
            /// </summary>
            public static PropertyKey Vendors { get { return new PropertyKey(new global::System.Guid("49753869-849c-4323-a41f-26d73f28b53b"), 100); } }

            /// <summary>
            /// System.Fonts.Version Even though this is a string property you should assume anything greater than 2.0 is considered an OpenType font, and anything less is considered just a TrueType font.    
            /// </summary>
            public static PropertyKey Version { get { return new PropertyKey(new global::System.Guid("fec7952b-4bf0-4c03-b6e1-2796818b7ca9"), 100); } }
        }

        /// <summary>
        /// GPS EXIF properties are required by some import devices (such as cameras) and do not convey computed
        /// values in and of themselves. The system GPS properties are used by the device following SI
        /// rules as the unaltered decimal value. Designated values are available to the user to represent
        /// notions such as radians. (EXIF does not adequately explain how to convert hours, minutes and seconds
        /// into decimal values. However, EXIF values are represented as arrays, while the system values
        /// are represented as scalar values.) EXIF supports positive and negative values. However
        /// conversions are required for some "Ref" values, (e.g. ImgDirection and ImgDirectionRef).
        /// </summary>
        public static class GPS
        {
            /// <summary>
            /// System.GPS.Altitude The altitude, in decimal meters    
            /// </summary>
            public static PropertyKey Altitude { get { return new PropertyKey(new global::System.Guid("827edb4f-5b73-44a7-891d-fdffabea35ca"), 100); } }

            /// <summary>
            /// System.GPS.AltitudeDenominator Denominator of the GPS Altitude measurement    
            /// </summary>
            public static PropertyKey AltitudeDenominator { get { return new PropertyKey(new global::System.Guid("78342dcb-e358-4145-ae9a-6bfe4e0f9f51"), 100); } }

            /// <summary>
            /// System.GPS.AltitudeNumerator Numerator of the GPS Altitude measurement    
            /// </summary>
            public static PropertyKey AltitudeNumerator { get { return new PropertyKey(new global::System.Guid("2dad1eb7-816d-40d3-9ec3-c9773be2aade"), 100); } }

            /// <summary>
            /// System.GPS.AltitudeRef Indicates whether altitude is above or below sea level    
            /// </summary>
            public static PropertyKey AltitudeRef { get { return new PropertyKey(new global::System.Guid("46ac629d-75ea-4515-867f-6dc4321c5844"), 100); } }

            /// <summary>
            /// System.GPS.AreaInformation The GPS area name    
            /// </summary>
            public static PropertyKey AreaInformation { get { return new PropertyKey(new global::System.Guid("972e333e-ac7e-49f1-8adf-a70d07a9bcab"), 100); } }

            /// <summary>
            /// System.GPS.DOP The GPS DOP (data degree of precision)    
            /// </summary>
            public static PropertyKey DOP { get { return new PropertyKey(new global::System.Guid("0cf8fb02-1837-42f1-a697-a7017aa289b9"), 100); } }

            /// <summary>
            /// System.GPS.DOPDenominator Denominator of the GPS DOP measurement    
            /// </summary>
            public static PropertyKey DOPDenominator { get { return new PropertyKey(new global::System.Guid("a0be94c5-50ba-487b-bd35-0654be8881ed"), 100); } }

            /// <summary>
            /// System.GPS.DOPNumerator Numerator of the GPS DOP measurement    
            /// </summary>
            public static PropertyKey DOPNumerator { get { return new PropertyKey(new global::System.Guid("47166b16-364f-4aa0-9f31-e2ab3df449c3"), 100); } }

            /// <summary>
            /// System.GPS.Date Date and time information relative to UTC (Coordinated Universal Time)    
            /// </summary>
            public static PropertyKey Date { get { return new PropertyKey(new global::System.Guid("3602c812-0f3b-45f0-85ad-603468d69423"), 100); } }

            /// <summary>
            /// System.GPS.DestBearing The GPS destination direction    
            /// </summary>
            public static PropertyKey DestBearing { get { return new PropertyKey(new global::System.Guid("c66d4b3c-e888-47cc-b99f-9dca3ee34dea"), 100); } }

            /// <summary>
            /// System.GPS.DestBearingDenominator Denominator of the GPS DestBearing measurement    
            /// </summary>
            public static PropertyKey DestBearingDenominator { get { return new PropertyKey(new global::System.Guid("7abcf4f8-7c3f-4988-ac91-8d2c2e97eca5"), 100); } }

            /// <summary>
            /// System.GPS.DestBearingNumerator Numerator of the GPS DestBearing measurement    
            /// </summary>
            public static PropertyKey DestBearingNumerator { get { return new PropertyKey(new global::System.Guid("ba3b1da9-86ee-4b5d-a2a4-a271a429f0cf"), 100); } }

            /// <summary>
            /// System.GPS.DestBearingRef Reference for DestBearing: T = True direction; M = Magnetic direction    
            /// </summary>
            public static PropertyKey DestBearingRef { get { return new PropertyKey(new global::System.Guid("9ab84393-2a0f-4b75-bb22-7279786977cb"), 100); } }

            /// <summary>
            /// System.GPS.DestDistance The GPS destination distance in units specified by System.GPS.DestDistanceRef    
            /// </summary>
            public static PropertyKey DestDistance { get { return new PropertyKey(new global::System.Guid("a93eae04-6804-4f24-ac81-09b266452118"), 100); } }

            /// <summary>
            /// System.GPS.DestDistanceDenominator Denominator of the GPS destination distance measurement    
            /// </summary>
            public static PropertyKey DestDistanceDenominator { get { return new PropertyKey(new global::System.Guid("9bc2c99b-ac71-4127-9d1c-2596d0d7dcb7"), 100); } }

            /// <summary>
            /// System.GPS.DestDistanceNumerator Numerator of the GPS destination distance measurement    
            /// </summary>
            public static PropertyKey DestDistanceNumerator { get { return new PropertyKey(new global::System.Guid("2bda47da-08c6-4fe1-80bc-a72fc517c5d0"), 100); } }

            /// <summary>
            /// System.GPS.DestDistanceRef Units used for the GPS destination distance value: M = Miles, K = Kilometers, N = Nautical miles    
            /// </summary>
            public static PropertyKey DestDistanceRef { get { return new PropertyKey(new global::System.Guid("ed4df2d3-8695-450b-856f-f5c1c53acb66"), 100); } }

            /// <summary>
            /// System.GPS.DestLatitude Destination latitude, expressed as a four-element array of rationals    
            /// </summary>
            public static PropertyKey DestLatitude { get { return new PropertyKey(new global::System.Guid("9d1d7cc5-5c39-451c-86b3-928e2d18cc47"), 100); } }

            /// <summary>
            /// System.GPS.DestLatitudeDenominator Denominator of the GPS DestLatitude measurement    
            /// </summary>
            public static PropertyKey DestLatitudeDenominator { get { return new PropertyKey(new global::System.Guid("3a372292-7fca-49a7-99d5-e47bb2d4e7ab"), 100); } }

            /// <summary>
            /// System.GPS.DestLatitudeNumerator Numerator of the GPS DestLatitude measurement    
            /// </summary>
            public static PropertyKey DestLatitudeNumerator { get { return new PropertyKey(new global::System.Guid("ecf4b6f6-d5a6-433c-bb92-4076650fc890"), 100); } }

            /// <summary>
            /// System.GPS.DestLatitudeRef Indicates whether the latitude is north or south latitude    
            /// </summary>
            public static PropertyKey DestLatitudeRef { get { return new PropertyKey(new global::System.Guid("cea820b9-ce61-4885-a128-005d9087c192"), 100); } }

            /// <summary>
            /// System.GPS.DestLongitude Destination longitude, expressed as a four-element array of rationals    
            /// </summary>
            public static PropertyKey DestLongitude { get { return new PropertyKey(new global::System.Guid("47a96261-cb4c-4807-8ad3-40b9d9dbc6bc"), 100); } }

            /// <summary>
            /// System.GPS.DestLongitudeDenominator Denominator of the GPS DestLongitude measurement    
            /// </summary>
            public static PropertyKey DestLongitudeDenominator { get { return new PropertyKey(new global::System.Guid("425d69e5-48ad-4900-8d80-6eb6b8d0ac86"), 100); } }

            /// <summary>
            /// System.GPS.DestLongitudeNumerator Numerator of the GPS DestLongitude measurement    
            /// </summary>
            public static PropertyKey DestLongitudeNumerator { get { return new PropertyKey(new global::System.Guid("a3250282-fb6d-48d5-9a89-dbcace75cccf"), 100); } }

            /// <summary>
            /// System.GPS.DestLongitudeRef Indicates whether the longitude is east or west longitude    
            /// </summary>
            public static PropertyKey DestLongitudeRef { get { return new PropertyKey(new global::System.Guid("182c1ea6-7c1c-4083-ab4b-ac6c9f4ed128"), 100); } }

            /// <summary>
            /// System.GPS.Differential Indicates whether differential correction is applied to the GPS receiver    
            /// </summary>
            public static PropertyKey Differential { get { return new PropertyKey(new global::System.Guid("aaf4ee25-bd3b-4dd7-bfc4-47f77bb00f6d"), 100); } }

            /// <summary>
            /// System.GPS.ImgDirection Indicates the direction of the image when it was captured    
            /// </summary>
            public static PropertyKey ImgDirection { get { return new PropertyKey(new global::System.Guid("16473c91-d017-4ed9-ba4d-b6baa55dbcf8"), 100); } }

            /// <summary>
            /// System.GPS.ImgDirectionDenominator Denominator of the GPS ImgDirection measurement    
            /// </summary>
            public static PropertyKey ImgDirectionDenominator { get { return new PropertyKey(new global::System.Guid("10b24595-41a2-4e20-93c2-5761c1395f32"), 100); } }

            /// <summary>
            /// System.GPS.ImgDirectionNumerator Numerator of the GPS ImgDirection measurement    
            /// </summary>
            public static PropertyKey ImgDirectionNumerator { get { return new PropertyKey(new global::System.Guid("dc5877c7-225f-45f7-bac7-e81334b6130a"), 100); } }

            /// <summary>
            /// System.GPS.ImgDirectionRef Reference for direction of image when captured: T = True direction; M = Magnetic direction    
            /// </summary>
            public static PropertyKey ImgDirectionRef { get { return new PropertyKey(new global::System.Guid("a4aaa5b7-1ad0-445f-811a-0f8f6e67f6b5"), 100); } }

            /// <summary>
            /// System.GPS.Latitude Latitude, expressed as a four-element array of rationals    
            /// </summary>
            public static PropertyKey Latitude { get { return new PropertyKey(new global::System.Guid("8727cfff-4868-4ec6-ad5b-81b98521d1ab"), 100); } }

            /// <summary>
            /// System.GPS.LatitudeDecimal Latitude, expressed as a decimal    
            /// </summary>
            public static PropertyKey LatitudeDecimal { get { return new PropertyKey(new global::System.Guid("0f55cde2-4f49-450d-92c1-dcd16301b1b7"), 100); } }

            /// <summary>
            /// System.GPS.LatitudeDenominator Denominator of the GPS Latitude measurement    
            /// </summary>
            public static PropertyKey LatitudeDenominator { get { return new PropertyKey(new global::System.Guid("16e634ee-2bff-497b-bd8a-4341ad39eeb9"), 100); } }

            /// <summary>
            /// System.GPS.LatitudeNumerator Numerator of the GPS Latitude measurement    
            /// </summary>
            public static PropertyKey LatitudeNumerator { get { return new PropertyKey(new global::System.Guid("7ddaaad1-ccc8-41ae-b750-b2cb8031aea2"), 100); } }

            /// <summary>
            /// System.GPS.LatitudeRef Indicates whether the latitude is north or south latitude    
            /// </summary>
            public static PropertyKey LatitudeRef { get { return new PropertyKey(new global::System.Guid("029c0252-5b86-46c7-aca0-2769ffc8e3d4"), 100); } }

            /// <summary>
            /// System.GPS.Longitude Longitude, expressed as a four-element array of rationals    
            /// </summary>
            public static PropertyKey Longitude { get { return new PropertyKey(new global::System.Guid("c4c4dbb2-b593-466b-bbda-d03d27d5e43a"), 100); } }

            /// <summary>
            /// System.GPS.LongitudeDecimal Longitude, expressed as a decimal    
            /// </summary>
            public static PropertyKey LongitudeDecimal { get { return new PropertyKey(new global::System.Guid("4679c1b5-844d-4590-baf5-f322231f1b81"), 100); } }

            /// <summary>
            /// System.GPS.LongitudeDenominator Denominator of the GPS Longitude measurement    
            /// </summary>
            public static PropertyKey LongitudeDenominator { get { return new PropertyKey(new global::System.Guid("be6e176c-4534-4d2c-ace5-31dedac1606b"), 100); } }

            /// <summary>
            /// System.GPS.LongitudeNumerator Numerator of the GPS Longitude measurement    
            /// </summary>
            public static PropertyKey LongitudeNumerator { get { return new PropertyKey(new global::System.Guid("02b0f689-a914-4e45-821d-1dda452ed2c4"), 100); } }

            /// <summary>
            /// System.GPS.LongitudeRef Indicates whether the longitude is east or west longitude    
            /// </summary>
            public static PropertyKey LongitudeRef { get { return new PropertyKey(new global::System.Guid("33dcf22b-28d5-464c-8035-1ee9efd25278"), 100); } }

            /// <summary>
            /// System.GPS.MapDatum Geodetic survey data used by GPS receiver    
            /// </summary>
            public static PropertyKey MapDatum { get { return new PropertyKey(new global::System.Guid("2ca2dae6-eddc-407d-bef1-773942abfa95"), 100); } }

            /// <summary>
            /// System.GPS.MeasureMode Indicates GPS measurement mode    
            /// </summary>
            public static PropertyKey MeasureMode { get { return new PropertyKey(new global::System.Guid("a015ed5d-aaea-4d58-8a86-3c586920ea0b"), 100); } }

            /// <summary>
            /// System.GPS.ProcessingMethod The GPS processing method    
            /// </summary>
            public static PropertyKey ProcessingMethod { get { return new PropertyKey(new global::System.Guid("59d49e61-840f-4aa9-a939-e2099b7f6399"), 100); } }

            /// <summary>
            /// System.GPS.Satellites Indicates the GPS satellites used for measurements    
            /// </summary>
            public static PropertyKey Satellites { get { return new PropertyKey(new global::System.Guid("467ee575-1f25-4557-ad4e-b8b58b0d9c15"), 100); } }

            /// <summary>
            /// System.GPS.Speed The GPS receiver speed of movement in units defined by System.GPS.SpeedRef    
            /// </summary>
            public static PropertyKey Speed { get { return new PropertyKey(new global::System.Guid("da5d0862-6e76-4e1b-babd-70021bd25494"), 100); } }

            /// <summary>
            /// System.GPS.SpeedDenominator Denominator of the GPS Speed measurement    
            /// </summary>
            public static PropertyKey SpeedDenominator { get { return new PropertyKey(new global::System.Guid("7d122d5a-ae5e-4335-8841-d71e7ce72f53"), 100); } }

            /// <summary>
            /// System.GPS.SpeedNumerator Numerator of the GPS Speed measurement    
            /// </summary>
            public static PropertyKey SpeedNumerator { get { return new PropertyKey(new global::System.Guid("acc9ce3d-c213-4942-8b48-6d0820f21c6d"), 100); } }

            /// <summary>
            /// System.GPS.SpeedRef Speed unit of the GPS receiver: K = km/h; M = mph; N = knots    
            /// </summary>
            public static PropertyKey SpeedRef { get { return new PropertyKey(new global::System.Guid("ecf7f4c9-544f-4d6d-9d98-8ad79adaf453"), 100); } }

            /// <summary>
            /// System.GPS.Status Status of the GPS receiver when the image is recorded: A = Measurement is in progress; V = the measurement is interrupted    
            /// </summary>
            public static PropertyKey Status { get { return new PropertyKey(new global::System.Guid("125491f4-818f-46b2-91b5-d537753617b2"), 100); } }

            /// <summary>
            /// System.GPS.Track Indicates the GPS receiver direction of movement in units defined by System.GPS.TrackRef    
            /// </summary>
            public static PropertyKey Track { get { return new PropertyKey(new global::System.Guid("76c09943-7c33-49e3-9e7e-cdba872cfada"), 100); } }

            /// <summary>
            /// System.GPS.TrackDenominator Denominator of the GPS Track measurement    
            /// </summary>
            public static PropertyKey TrackDenominator { get { return new PropertyKey(new global::System.Guid("c8d1920c-01f6-40c0-ac86-2f3a4ad00770"), 100); } }

            /// <summary>
            /// System.GPS.TrackNumerator Numerator of the GPS Track measurement    
            /// </summary>
            public static PropertyKey TrackNumerator { get { return new PropertyKey(new global::System.Guid("702926f4-44a6-43e1-ae71-45627116893b"), 100); } }

            /// <summary>
            /// System.GPS.TrackRef Indicates the character used to represent speed in units that are here expressed as M/S, K/M, I/S. Must be M = mile, K = Km, "N" = Knots    
            /// </summary>
            public static PropertyKey TrackRef { get { return new PropertyKey(new global::System.Guid("35dbe6fe-44c3-4400-aaae-d2c799c407e8"), 100); } }

            /// <summary>
            /// System.GPS.VersionID Indicates the version of GPS IFD    
            /// </summary>
            public static PropertyKey VersionID { get { return new PropertyKey(new global::System.Guid("22704da4-c6b2-4a99-8e56-f16df8c92599"), 100); } }
        }

        /// <summary>
        /// System.Game properties describes meta data stored in both APPX game packages (under GameInfo) and NGC GMEX packages under gmx.cfg.
        /// </summary>
        public static class Game
        {
            /// <summary>
            /// System.Game.Description Describes the text for the description section of the detail page.    
            /// </summary>
            public static PropertyKey Description { get { return new PropertyKey(new global::System.Guid("26b8d54f-371f-4aeb-8a84-9224aea4d40a"), 18); } }

            /// <summary>
            /// System.Game.Developer The developer string with an optional homepage as well    
            /// </summary>
            public static PropertyKey Developer { get { return new PropertyKey(new global::System.Guid("26b8d54f-371f-4aeb-8a84-9224aea4d40a"), 22); } }

            /// <summary>
            /// System.Game.DeveloperNoLink The developer string without the homepage (the GameExplorer UI pieces the developer and homepage together as a link prompt, so contruct statically a developer link pair is not possible for the UX)    
            /// </summary>
            public static PropertyKey DeveloperNoLink { get { return new PropertyKey(new global::System.Guid("26b8d54f-371f-4aeb-8a84-9224aea4d40a"), 57); } }

            /// <summary>
            /// System.Game.Genre Describes the text of the genre.    
            /// </summary>
            public static PropertyKey Genre { get { return new PropertyKey(new global::System.Guid("26b8d54f-371f-4aeb-8a84-9224aea4d40a"), 24); } }

            /// <summary>
            /// System.Game.HomepageTask The URL of the developers games homepage.    
            /// </summary>
            public static PropertyKey HomepageTask { get { return new PropertyKey(new global::System.Guid("26b8d54f-371f-4aeb-8a84-9224aea4d40a"), 42); } }

            /// <summary>
            /// System.Game.IntUpdateStatus the numeric value of the Change Type taken from the accepted updates value.    
            /// </summary>
            public static PropertyKey IntUpdateStatus { get { return new PropertyKey(new global::System.Guid("bb44403b-1399-4650-95eb-03c53a57c2cf"), 60); } }

            /// <summary>
            /// System.Game.LastPlayed Max game played date returned by SQM catalog supporting sorting/grouping    
            /// </summary>
            public static PropertyKey LastPlayed { get { return new PropertyKey(new global::System.Guid("26b8d54f-371f-4aeb-8a84-9224aea4d40a"), 36); } }

            /// <summary>
            /// System.Game.NonOptionalRatingDescriptors expanded at the NGC UI layer.    
            /// </summary>
            public static PropertyKey NonOptionalRatingDescriptors { get { return new PropertyKey(new global::System.Guid("26b8d54f-371f-4aeb-8a84-9224aea4d40a"), 38); } }

            /// <summary>
            /// System.Game.OptionalRatingDescriptors expanded at the NGC UI layer.    
            /// </summary>
            public static PropertyKey OptionalRatingDescriptors { get { return new PropertyKey(new global::System.Guid("26b8d54f-371f-4aeb-8a84-9224aea4d40a"), 37); } }

            /// <summary>
            /// System.Game.Publisher The publisher string plus homepage as well    
            /// </summary>
            public static PropertyKey Publisher { get { return new PropertyKey(new global::System.Guid("26b8d54f-371f-4aeb-8a84-9224aea4d40a"), 21); } }

            /// <summary>
            /// System.Game.PublisherNoLink The publisher string - the GameExplorer UI currently concats the the Developer with the URLName. This means there needs to be the developer string only for the Publisher eg a method for displaying the Publisher string without the homepage.    
            /// </summary>
            public static PropertyKey PublisherNoLink { get { return new PropertyKey(new global::System.Guid("26b8d54f-371f-4aeb-8a84-9224aea4d40a"), 58); } }

            /// <summary>
            /// System.Game.Rating Describes the numeric rating of the game, corresponds to the Rating in rich metadata.    
            /// </summary>
            public static PropertyKey Rating { get { return new PropertyKey(new global::System.Guid("26b8d54f-371f-4aeb-8a84-9224aea4d40a"), 28); } }

            /// <summary>
            /// System.Game.RatingDescription corresponds to the Rating Description in rich metadata.    
            /// </summary>
            public static PropertyKey RatingDescription { get { return new PropertyKey(new global::System.Guid("26b8d54f-371f-4aeb-8a84-9224aea4d40a"), 30); } }

            /// <summary>
            /// System.Game.RatingDescriptors    
            /// </summary>
            public static PropertyKey RatingDescriptors { get { return new PropertyKey(new global::System.Guid("26b8d54f-371f-4aeb-8a84-9224aea4d40a"), 31); } }

            /// <summary>
            /// System.Game.RatingLong    
            /// </summary>
            public static PropertyKey RatingLong { get { return new PropertyKey(new global::System.Guid("26b8d54f-371f-4aeb-8a84-9224aea4d40a"), 29); } }

            /// <summary>
            /// System.Game.RatingProviderName Rating Provider String corresponds to the Rating String Resource/Loca Source.    
            /// </summary>
            public static PropertyKey RatingProviderName { get { return new PropertyKey(new global::System.Guid("26b8d54f-371f-4aeb-8a84-9224aea4d40a"), 39); } }

            /// <summary>
            /// System.Game.RatingResourceId Rating Image Resource ID. Resource Image identifier within the files resource section.    
            /// </summary>
            public static PropertyKey RatingResourceId { get { return new PropertyKey(new global::System.Guid("26b8d54f-371f-4aeb-8a84-9224aea4d40a"), 34); } }

            /// <summary>
            /// System.Game.RatingResourcePath Path within the file to the resource section that will provide the rating image.    
            /// </summary>
            public static PropertyKey RatingResourcePath { get { return new PropertyKey(new global::System.Guid("26b8d54f-371f-4aeb-8a84-9224aea4d40a"), 32); } }

            /// <summary>
            /// System.Game.RatingResourceType The formalized name for the type of resource src the ratings image is taken from within the file.    
            /// </summary>
            public static PropertyKey RatingResourceType { get { return new PropertyKey(new global::System.Guid("26b8d54f-371f-4aeb-8a84-9224aea4d40a"), 33); } }

            /// <summary>
            /// System.Game.RatingUrl The url describing the rating in Game Explorer.    
            /// </summary>
            public static PropertyKey RatingUrl { get { return new PropertyKey(new global::System.Guid("26b8d54f-371f-4aeb-8a84-9224aea4d40a"), 35); } }

            /// <summary>
            /// System.Game.ReleaseDate Game Release date and time, corresponds to the RTM date and time in rich metadata.    
            /// </summary>
            public static PropertyKey ReleaseDate { get { return new PropertyKey(new global::System.Guid("26b8d54f-371f-4aeb-8a84-9224aea4d40a"), 19); } }

            /// <summary>
            /// System.Game.Restricted    
            /// </summary>
            public static PropertyKey Restricted { get { return new PropertyKey(new global::System.Guid("26b8d54f-371f-4aeb-8a84-9224aea4d40a"), 52); } }

            /// <summary>
            /// System.Game.RichApplicationName    
            /// </summary>
            public static PropertyKey RichApplicationName { get { return new PropertyKey(new global::System.Guid("26b8d54f-371f-4aeb-8a84-9224aea4d40a"), 53); } }

            /// <summary>
            /// System.Game.RichComment    
            /// </summary>
            public static PropertyKey RichComment { get { return new PropertyKey(new global::System.Guid("26b8d54f-371f-4aeb-8a84-9224aea4d40a"), 56); } }

            /// <summary>
            /// System.Game.RichLevel    
            /// </summary>
            public static PropertyKey RichLevel { get { return new PropertyKey(new global::System.Guid("26b8d54f-371f-4aeb-8a84-9224aea4d40a"), 55); } }

            /// <summary>
            /// System.Game.RichSaveName    
            /// </summary>
            public static PropertyKey RichSaveName { get { return new PropertyKey(new global::System.Guid("26b8d54f-371f-4aeb-8a84-9224aea4d40a"), 54); } }

            /// <summary>
            /// System.Game.Type Describes the text for the type of game ("game type").    
            /// </summary>
            public static PropertyKey Type { get { return new PropertyKey(new global::System.Guid("6ccd0131-c397-4744-b2d8-d2c13f457026"), 80); } }

            /// <summary>
            /// System.Game.UpdateStatus If this game has had updates applied this is the type of update or a string containing the number of updates applied.    
            /// </summary>
            public static PropertyKey UpdateStatus { get { return new PropertyKey(new global::System.Guid("c9b88dba-04db-4887-a200-cf0d3afe1146"), 99); } }

            /// <summary>
            /// System.Game.WinSPRMinimum XML-based Software Protection Rating data for PC games    
            /// </summary>
            public static PropertyKey WinSPRMinimum { get { return new PropertyKey(new global::System.Guid("e6c3d9ad-7b32-4efe-a167-0a868ffdf3af"), 100); } }

            /// <summary>
            /// System.Game.WinSPRRecommended    
            /// </summary>
            public static PropertyKey WinSPRRecommended { get { return new PropertyKey(new global::System.Guid("b771b352-8692-42e6-ac33-cc7b062ad950"), 100); } }
        }

        /// <summary>
        /// Generic properties are used as helper for representing disposition information    
        /// </summary>
        public static partial class Generic
        {
            /// <summary>
            /// System.Generic.Boolean Denotes whether or not the given property is a boolean type.    
            /// </summary>
            public static PropertyKey Boolean { get { return new PropertyKey(new global::System.Guid("1e3ee840-bc2b-476c-8237-2acd1a839b22"), 15); } }
        }
    }
}
