/*
 * Asks a handler which characters names in a folder may or may not contain. Both strings start
 * null, and _changed records whether either setter stored a different value.
 */
using System;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core
{

    [ComVisible(true)]
    public sealed class GetNameValidCharactersEventArgs : EventArgs
    {
        internal bool _changed;
        private String? _validCharacters;
        private String? _invalidCharacters;

        internal GetNameValidCharactersEventArgs(ShellFolder folder)
        {
            Folder = folder;
        }

        public ShellFolder Folder { get; }
        
        public String? ValidCharacters
        {
            get => _validCharacters;
            set
            {
                // String equality compares content. Assigning an equal string, or null while the
                // value is still null, leaves _changed false.
                if (_validCharacters == value)
                    return;
                _validCharacters = value;
                _changed = true;
            }
        }

        public String? InvalidCharacters
        {
            get => _invalidCharacters;
            set
            {
                if (_invalidCharacters == value)
                    return;
                _invalidCharacters = value;
                _changed = true;
            }
        }

    }

}
