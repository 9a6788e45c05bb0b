/*
 * Carries the inputs and results of one shell item operation. The item, operation kind, flags,
 * owner window, parent id list and property values are filled in internally. Handlers report back
 * through HResult, NewIdList and NewId, and HResult starts at E_NOTIMPL until a handler changes
 * it.
 */
using System;
using System.Collections.Generic;
using callback.ZenteVan.Core.WindowsPropertySystem;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core
{
    public sealed class ShellOperationEventArgs : EventArgs
    {
        /// <summary>
        /// Filled internally and exposed read-only through PropertyValues.
        /// </summary>
        internal readonly Dictionary<PropertyKey, object> _propertyValues = [];

        internal ShellOperationEventArgs()
        {
            HResult = HResults.E_NOTIMPL;
        }

        public ShellItem Item { get; internal set; }

        public ShellOperation Operation { get; internal set; }

        public TRANSFER_SOURCE_FLAGS Flags { get; internal set; }

        public SHGDNF DesignName { get; internal set; }

        public string NewName { get; internal set; }

        public IntPtr HwndOwner { get; internal set; }

        public ShellItemIdList ParentIdList { get; internal set; }

        public IReadOnlyDictionary<PropertyKey, object> PropertyValues
        {
            get
            {
                return _propertyValues;
            }
        }

        /// <summary>
        /// The getter returns the last id of NewIdList, or null when no list is set. The setter
        /// works only for SetNameOf, clears the list on null, and otherwise replaces it with a
        /// one-element list.
        /// </summary>
        public ShellItemId NewId
        {
            get
            {
                return NewIdList?.Last;
            }
            set
            {
                if (Operation != ShellOperation.SetNameOf)
                {
                    throw new InvalidOperationException();
                }
                if (value == null)
                {
                    NewIdList = null;
                    return;
                }
                NewIdList = new ShellItemIdList(new ShellItemId[] { value });
            }
        }

        /// <summary>
        /// Can be assigned directly, without the operation check that NewId applies.
        /// </summary>
        public ShellItemIdList NewIdList { get; set; }

        public int HResult { get; set; }
    }
}
