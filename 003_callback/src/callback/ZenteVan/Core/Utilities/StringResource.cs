/*
 * Holds one block of a string table resource: sixteen consecutive string ids. Each is stored as a
 * 16-bit character count followed by that many UTF-16 characters, and block n covers ids (n-1)*16
 * through (n-1)*16+15. Strings and SetValue read Data before using the dictionary so that the
 * LoadData override has filled it. SetValue edits the dictionary and rewrites the whole block
 * through WriteData.
 */
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace callback.ZenteVan.Core.Utilities
{
    internal sealed class StringResource : Resource
    {
        private readonly Dictionary<ushort, string> _strings = new Dictionary<ushort, string>();

        internal StringResource(ResourceFile file, string type, string name, ushort langId)
            : base(file, type, name, langId)
        {
        }

        public IReadOnlyDictionary<ushort, string> Strings
        {
            get
            {
                _ = Data;
                return _strings;
            }
        }

        /// <summary>
        /// null removes an id, returning false if it was absent. A non-null value may only replace
        /// an existing id, otherwise ArgumentException is thrown. An unchanged value returns false
        /// without rewriting.
        /// </summary>
        public bool SetValue(ushort id, string str)
        {
            _ = Data;
            if (str == null)
            {
                if (!_strings.Remove(id))
                    return false;
            }
            else
            {
                if (!_strings.TryGetValue(id, out string currentName))
                    throw new System.ArgumentException(null, nameof(id));
                if (currentName == str)
                    return false;

                _strings[id] = str;
            }

            WriteData();
            return true;
        }

        private void WriteData()
        {
            using var memoryStream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memoryStream, Encoding.Unicode);

            for (int i = 0; i < 16; ++i)
            {
                // Example: NameInteger 2 gives ids 16 to 31. Missing ids are written as a zero
                // length, so the block always holds 16 slots.
                ushort id = (ushort)(((NameInteger - 1) * 16) + i);
                if (_strings.TryGetValue(id, out string str))
                {
                    writer.Write((ushort)str.Length);
                    writer.Write(str.ToCharArray());
                }
                else
                {
                    writer.Write((ushort)0);
                }
            }

            Data = memoryStream.ToArray();
        }

        protected override byte[] LoadData()
        {
            byte[] data = base.LoadData();

            if (data != null && data.Length > 0)
            {
                using var memoryStream = new MemoryStream(data);
                BinaryReader reader = new BinaryReader(memoryStream, Encoding.Unicode);

                for (int i = 0; i < 16; ++i)
                {
                    // Stops early if the data ends before all 16 slots are read. Slots with zero
                    // length add no dictionary entry.
                    if (reader.BaseStream.Position == data.Length)
                        break;

                    short length = reader.ReadInt16();
                    if (length != 0)
                    {
                        ushort id = (ushort)(((NameInteger - 1) * 16) + i);
                        string str = new string(reader.ReadChars(length));
                        _strings.Add(id, str);
                    }
                }
            }

            return data;
        }
    }
}
