/*
 * Pairs a GUID with an optional message. The nested RoInformationBar is a read-only variant whose
 * overridden setters throw NotSupportedException.
 */
using System;
using System.Runtime.InteropServices;

#nullable enable

namespace callback.ZenteVan.Core
{

    [ComVisible(true)]
    public class InformationBar
    {
        public virtual Guid Guid { get; set; }
        public virtual String? Message { get; set; }


        internal class RoInformationBar : InformationBar
        {

            public RoInformationBar(Guid guid, String? message)
            {
                // Writes through the base setters because this class's own setters throw.
                base.Guid = guid;
                base.Message = message;
            }

            public override Guid Guid
            {
                get => base.Guid;
                set => throw new NotSupportedException();
            }
            public override String? Message
            {
                get => base.Message;
                set => throw new NotSupportedException();
            }

        }

    }

}
