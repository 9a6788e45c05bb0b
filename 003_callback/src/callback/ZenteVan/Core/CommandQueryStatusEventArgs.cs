/*
 * Carries a command status query to handlers. _identifiers and _flags are parallel lists filled
 * internally, so the flag for an identifier sits at the same index. A handler answers through
 * SetFlags, CommandText, CommandTextType and HResult.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.WindowsShell;

#nullable enable

namespace callback.ZenteVan.Core
{

    [ComVisible(true)]
    public sealed class CommandQueryStatusEventArgs : EventArgs
    {
        internal readonly List<int> _identifiers = new List<int>();
        internal readonly List<OLECMDF> _flags = new List<OLECMDF>();

        internal CommandQueryStatusEventArgs()
        {
            // E_NOTIMPL
            HResult = unchecked((Int32)0x80004001);
        }

        public ShellFolder Folder { get; internal set; }
        public Guid Group { get; internal set; }
        public IReadOnlyList<Int32> Identifiers => _identifiers.AsReadOnly();
        public IReadOnlyList<OLECMDF> Flags => _flags.AsReadOnly();
        public OLECMDTEXTF? RequiredCommandTextType { get; internal set; }
        public OLECMDTEXTF CommandTextType { get; set; }
        public String? CommandText { get; set; }
        public Int32 HResult { get; set; }

        public void SetFlags(Int32 identifier, OLECMDF flags)
        {
            // Only the first matching identifier is updated. An identifier that was not queried
            // throws ArgumentException instead of growing the lists. Writing by index relies on
            // both lists having been filled in step.
            var index = _identifiers.FindIndex(i => i == identifier);
            if (index < 0)
                throw new ArgumentException(null, nameof(identifier));
            
            _flags[index] = flags;
        }

    }

}
