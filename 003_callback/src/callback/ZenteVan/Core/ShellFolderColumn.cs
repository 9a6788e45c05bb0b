/*
 * Wraps a property key as a folder column whose column-state flags start from the key's property
 * description, when one exists. IsHidden reads and writes only the hidden bit of State and leaves
 * the other flags as they are. ToString likewise prefers the description and falls back to the
 * key.
 */
using callback.ZenteVan.Core.WindowsPropertySystem;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core
{
    public class ShellFolderColumn
    {
        public ShellFolderColumn(PropertyKey key)
        {
            PropertyKey = key;
            var description = PropertyKey.Description;
            // Without a description, State keeps its default value.
            if (description != null)
                State = description.ColumnState;
        }

        public PropertyKey PropertyKey { get; }

        public virtual SHCOLSTATE State { get; set; }

        public bool IsHidden
        {
            get { return (State & SHCOLSTATE.SHCOLSTATE_HIDDEN) == SHCOLSTATE.SHCOLSTATE_HIDDEN; }
            set
            {
                if (value) this.State |= SHCOLSTATE.SHCOLSTATE_HIDDEN;
                else this.State &= ~SHCOLSTATE.SHCOLSTATE_HIDDEN;
            }
        }

        public override string ToString()
        {
            var description = PropertyKey.Description;
            if (description == null)
                return PropertyKey.ToString();
            return description.ToString();
        }
    }
}
