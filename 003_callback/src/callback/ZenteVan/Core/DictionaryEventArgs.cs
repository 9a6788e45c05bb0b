/*
 * Hands a handler a dictionary of named values to read or fill. IsCancelable is fixed at
 * construction and sits beside the inherited Cancel flag. A null dictionary throws at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.WindowsPropertySystem;

#nullable enable

namespace callback.ZenteVan.Core
{
    [ComVisible(true)]
    public class DictionaryEventArgs : CancelEventArgs
    {

        public DictionaryEventArgs(IDictionary<string, object?> dictionary, Boolean isCancelable = false)
        {
            if (dictionary is null)
                throw new ArgumentNullException(nameof(dictionary));
            
            Dictionary = dictionary;
            IsCancelable = isCancelable;
        }

        public Boolean IsCancelable { get; }
        public IDictionary<String, Object?> Dictionary { get; }

    }

}
