using ShellN;
using System;

#nullable enable

namespace callback.ZenteVan.Core.WindowsShell;

    /// <summary>
    /// Implements the shell folder view events.
    // http://msdn.microsoft.com/en-us/library/windows/desktop/bb762730(v=vs.85).aspx
    /// </summary>
    public class FolderViewEvents : DispatchEvents
    {
        /// <summary>
        /// Dispatch interface id of the event source. It is passed to the base class, which
        /// connects this object as a sink for that interface.
        /// </summary>
        private static readonly Guid DIID_DShellFolderViewEvents = new Guid("62112aa2-ebe4-11cf-a5fb-0020afe7292d");

        /// <summary>
        /// Each constant is a DISPID of that dispatch interface. OnEvent routes each one to one
        /// .NET event. A DISPID not listed here is passed only to base.OnEvent.
        /// </summary>
        private const int DISPID_SELECTIONCHANGED = 0x000000c8;
        private const int DISPID_FILELISTENUMDONE = 0x000000c9;
        private const int DISPID_VERBINVOKED = 0x000000ca;
        private const int DISPID_DEFAULTVERBINVOKED = 0x000000cb;
        private const int DISPID_BEGINDRAG = 0x000000cc;
        private const int DISPID_VIEWMODECHANGED = 0x000000cd;
        private const int DISPID_NOITEMSTATE_CHANGED = 0x000000ce;
        private const int DISPID_CONTENTSCHANGED = 0x000000cf;
        private const int DISPID_FOCUSCHANGED = 0x000000d0;
        private const int DISPID_CHECKSTATECHANGED = 0x000000d1;
        private const int DISPID_ORDERCHANGED = 0x000000d2;
        private const int DISPID_VIEWPAINTDONE = 0x000000d3;
        private const int DISPID_COLUMNSCHANGED = 0x000000d4;
        private const int DISPID_CTRLMOUSEWHEEL = 0x000000d5;
        private const int DISPID_SORTDONE = 0x000000d6;
        private const int DISPID_ICONSIZECHANGED = 0x000000d7;
        // 216 removed
        private const int DISPID_FOLDERCHANGED = 0x000000d9;
        private const int DISPID_FILTERINVOKED = 0x000000da;

        private const int DISPID_WORDWHEELEDITED = 0x000000db;

        // DWM Extended DISPIDs
        private const int DISPID_SELECTEDITEMCHANGED = 0x000000dc;
        private const int DISPID_EXPLORERWINDOWREADY = 0x000000dd;

        // Generated when the system image for one of our icons is available. The DISPPARAMS include the ID of the item that has been updated.
        // AutoResize columns when an image arrives, so the columns don't get a lot of empty space. Otherwise getting an image can suddenly
        // make the columns tiny because the imagea are so large.
        private const int DISPID_UPDATEIMAGE = 0x000000de;

        private const int DISPID_INITIALENUMERATIONDONE = 0x000000df;

        /// <summary>
        /// Indicates that the EnterpriseId prop may have changed for the UseFolderSafeView. 
        /// Containers should call EnterpriseId::Get to get the new value, and pass it to all the folders that should be allowed to appear 
        /// in the FolderSafeView.
        /// </summary>
        private const int DISPID_ENTERPRISEIDCHANGED = 0x000000e0;

        /// The selection of the view has changed.
        public event EventHandler<DispatchEventArgs>? SelectionChanged;

        /// Submitted the item to definition handler for the object.
        public event EventHandler<DispatchEventArgs>? VerbInvoked;

        // The requested item enumeration was completed.
        public event EventHandler<DispatchEventArgs>? FileListEnumDone;

        /// The view invoked the default action for an item of the view.
        public event EventHandler<DispatchEventArgs>? DefaultVerbInvoked;

        /// The user has initiated a drag within the view.
        public event EventHandler<DispatchEventArgs>? BeginDrag;

        /// The user changed the view mode from within the view, such as via Ctrl + Shift + 2, but not from changing ViewMode via the IFolderView interface directly.
        public event EventHandler<DispatchEventArgs>? ViewModeChanged;

        /// The user has changed between having items and having no items.
        public event EventHandler<DispatchEventArgs>? NoItemStateChanged;

        /// The view has invalidated contents in the folder and has possibly changed item offsets
        public event EventHandler<DispatchEventArgs>? ContentsChanged;

        /// The focus of the folder has changed to a new item or to no item.
        public event EventHandler<DispatchEventArgs>? FocusChanged;

        /// The checkbox state of an item has changed (Only for AutoCheckSelect views).
        public event EventHandler<DispatchEventArgs>? CheckStateChanged;

        /// Order of items changed due to things like dragging icons, or inserting items in sorted mode.
        public event EventHandler<DispatchEventArgs>? OrderChanged;

        /// The folder view was completely repainted.
        public event EventHandler<DispatchEventArgs>? ViewPaintDone;

        /// The columns displayed in the folder view have changed or a column's width has been changed. The VT_VARIANT parameter will provide more information.
        public event EventHandler<DispatchEventArgs>? ColumnsChanged;

        /// Ctrl+MouseWheel used to change the amount of zoom.
        public event EventHandler<DispatchEventArgs>? CtrlMouseWheel;

        /// A sort has been applied in the List view.
        public event EventHandler<DispatchEventArgs>? SortDone;

        /// The icon size of a view has changed.
        public event EventHandler<DispatchEventArgs>? IconSizeChanged;

        /// The folder the view is showing changed.
        public event EventHandler<DispatchEventArgs>? FolderChanged;

        /// A filter has been invoked.
        public event EventHandler<DispatchEventArgs>? FilterInvoked;

        /// The WordWheel edit box text has changed.
        public event EventHandler<DispatchEventArgs>? WordWheelEdited;

        /// The selected item has changed.
        public event EventHandler<DispatchEventArgs>? SelectedItemChanged;

        /// <summary>
        /// The ExplorerWindow is ready to be shown.
        /// </summary>
        public event EventHandler<DispatchEventArgs>? ExplorerWindowReady;

        /// <summary>
        ///	Generated when the system image for one of our icons is available. The DISPPARAMS include the ID of the item that has been updated.
        /// AutoResize columns when an image arrives, so the columns don't get a lot of empty space. Otherwise getting an image can suddenly
        /// make the columns tiny because the imagea are so large.
        ///	</summary>
        public event EventHandler<DispatchEventArgs>? UpdateImage;

        /// <summary>
        ///	Sent after the initial enumeration of items has been done, after one or more FileListEnumDone events.
        ///	</summary>
        public event EventHandler<DispatchEventArgs>? InitialEnumerationDone;

        /// <summary>
        /// Indicates that the EnterpriseId prop may have changed for the FolderSafeView. 
        /// ShellBrowser::Get to get the new value, and pass it to all the folders that should be allowed to appear in the FolderSafeView.
        /// </summary>
        public event EventHandler<DispatchEventArgs>? EnterpriseIdChanged;

        /// <summary>
        /// Initializes new instance of <see cref="FolderViewEvents"/> class.
        /// </summary>
        /// <param name="view">A native object that supports the <see cref="IShellView"/>.</param>
        public FolderViewEvents(object view) : this(GetView(view))
        {
        }

        /// <summary>
        /// Initializes new instance of <see cref="FolderViewEvents"/> class.
        /// </summary>
        /// <param name="view">A shell view.</param>
        public FolderViewEvents(View view) : this(GetView(view))
        {
        }

        /// <summary>
        /// Initializes new instance of <see cref="FolderViewEvents"/> class.
        /// </summary>
        /// <param name="view">A shell folder.</param>
        public FolderViewEvents(FolderView view) : this(GetView(view))
        {
        }

        /// <summary>
        /// This accepts the three wrapper forms and a raw IShellView, and always unwraps to the
        /// underlying IShellView. Any other object is rejected with ArgumentException.
        /// </summary>
        private static IShellView GetView(object view)
        {
            // The typed constructors also route through here, so a null View or FolderView throws
            // ArgumentNullException instead of a NullReferenceException.
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view));
            }

            if (view is View sv)
            {
                return sv._view;
            }
            else if (view is FolderView fv)
            {
                return fv._shellView;
            }
            else if (view is IShellView)
            {
                return (IShellView)view;
            }

            throw new ArgumentException(null, nameof(view));
        }

        private static object GetDisp(IShellView view)
        {
            // The view's background object is asked for IDispatch. This object raises the folder
            // view events. The call always throws on failure, because a sink cannot be attached
            // without it.
            view.GetItemObject((uint)SVGIO.SVGIO_BACKGROUND, typeof(IDispatch).GUID, out var result).ThrowOnError(true);
            // The null-forgiving operator is used because ThrowOnError(true) has already thrown if
            // the call failed.
            return result!;
        }

        /// <summary>
        /// GetDisp runs in the base constructor argument list, before this body. A view that cannot
        /// provide the dispatch object fails construction before View is assigned.
        /// </summary>
        private FolderViewEvents(IShellView view)
            : base(DIID_DShellFolderViewEvents, GetDisp(view))
        {
            // A new View wrapper is created here, not reused from the caller, even when a View was
            // passed in.
            View = new View(view, null);
        }

        /// <summary>
        /// Gets the view.
        /// </summary>
        public View View { get; }

        /// <inheritdoc/>
        protected override void OnEvent(object? sender, DispatchEventArgs e)
        {
            // The base handler runs first for every DISPID, including unknown ones. The typed
            // event is raised only after it returns.
            base.OnEvent(sender, e);
            // Handlers run synchronously on the thread that delivers the COM event. A handler that
            // throws leaves the remaining work of this call undone.
            switch (e.DispId)
            {
                case DISPID_SELECTIONCHANGED:
                    SelectionChanged?.Invoke(this, e);
                    break;
                case DISPID_FILELISTENUMDONE:
                    FileListEnumDone?.Invoke(this, e);
                    break;
                case DISPID_VERBINVOKED:
                    VerbInvoked?.Invoke(this, e);
                    break;
                case DISPID_DEFAULTVERBINVOKED:
                    DefaultVerbInvoked?.Invoke(this, e);
                    break;
                case DISPID_BEGINDRAG:
                    BeginDrag?.Invoke(this, e);
                    break;
                case DISPID_VIEWMODECHANGED:
                    ViewModeChanged?.Invoke(this, e);
                    break;
                case DISPID_NOITEMSTATE_CHANGED:
                    NoItemStateChanged?.Invoke(this, e);
                    break;
                case DISPID_CONTENTSCHANGED:
                    ContentsChanged?.Invoke(this, e);
                    break;
                case DISPID_FOCUSCHANGED:
                    FocusChanged?.Invoke(this, e);
                    break;
                case DISPID_CHECKSTATECHANGED:
                    CheckStateChanged?.Invoke(this, e);
                    break;
                case DISPID_ORDERCHANGED:
                    OrderChanged?.Invoke(this, e);
                    break;
                case DISPID_VIEWPAINTDONE:
                    ViewPaintDone?.Invoke(this, e);
                    break;
                case DISPID_COLUMNSCHANGED:
                    ColumnsChanged?.Invoke(this, e);
                    break;
                case DISPID_CTRLMOUSEWHEEL:
                    CtrlMouseWheel?.Invoke(this, e);
                    break;
                case DISPID_SORTDONE:
                    SortDone?.Invoke(this, e);
                    break;
                case DISPID_ICONSIZECHANGED:
                    IconSizeChanged?.Invoke(this, e);
                    break;
                case DISPID_FOLDERCHANGED:
                    FolderChanged?.Invoke(this, e);
                    break;
                case DISPID_FILTERINVOKED:
                    FilterInvoked?.Invoke(this, e);
                    break;
                case DISPID_WORDWHEELEDITED:
                    WordWheelEdited?.Invoke(this, e);
                    break;
                case DISPID_SELECTEDITEMCHANGED:
                    SelectedItemChanged?.Invoke(this, e);
                    break;
                case DISPID_EXPLORERWINDOWREADY:
                    ExplorerWindowReady?.Invoke(this, e);
                    break;
                case DISPID_UPDATEIMAGE:
                    UpdateImage?.Invoke(this, e);
                    break;
                case DISPID_INITIALENUMERATIONDONE:
                    InitialEnumerationDone?.Invoke(this, e);
                    break;
                case DISPID_ENTERPRISEIDCHANGED:
                    EnterpriseIdChanged?.Invoke(this, e);
                    break;
            }
        }
    }
