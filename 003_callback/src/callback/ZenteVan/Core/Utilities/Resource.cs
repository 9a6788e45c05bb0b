/*
 * Describes one resource entry of a ResourceFile by type, name and language, where integer
 * identifiers are kept as "#" followed by the decimal number. Its bytes are read from the owning
 * file on first access to Data, and assigning different bytes marks it changed so that
 * ResourceFile.Commit writes it. NamePtr and TypePtr turn the identifiers into the pointer form
 * the Win32 update call takes, allocating unmanaged strings that stay alive until FreePtrs or
 * Dispose.
 */
using System;
using System.Runtime.InteropServices;

namespace callback.ZenteVan.Core.Utilities
{
    internal class Resource : IDisposable
    {
        internal ResourceFile _file;
        byte[] _data;
        bool _dataLoaded;
        /// <summary>
        /// ResourceFile.Commit reads this flag to choose which resources to write; only the Data
        /// setter sets it.
        /// </summary>
        internal bool _dataChanged;
        IntPtr _namePtr;
        IntPtr _typePtr;

        internal Resource(ResourceFile file, string type, string name, ushort langId)
        {
            _file = file;

            Type = type;
            Name = name;
            LangId = langId;
        }

        public ushort LangId { get; }

        public string Name { get; }

        public string Type { get; }

        public ushort TypeInteger
        {
            get
            {
                if (Type.StartsWith("#", StringComparison.Ordinal))
                {
                    // For Type "#6" this returns 6. ushort.Parse throws if the text after "#" is
                    // not a number from 0 to 65535, and a type without "#" yields 0.
                    return ushort.Parse(Type.Substring(1));
                }

                return 0;
            }
        }

        public ushort NameInteger
        {
            get
            {
                if (Name.StartsWith("#", StringComparison.Ordinal))
                {
                    return ushort.Parse(Name.Substring(1));
                }

                return 0;
            }
        }

        internal IntPtr NamePtr
        {
            get
            {
                var nameInt = NameInteger;
                if (nameInt != 0)
                {
                    // Integer identifiers are passed as the pointer value itself, the Win32
                    // convention for numeric resource ids. "#0" parses to 0, so it takes the
                    // string path instead.
                    return new IntPtr(nameInt);
                }

                if (_namePtr == IntPtr.Zero)
                {
                    // The string is allocated once and cached; it must be released through
                    // FreePtrs, which ResourceFile calls after each update call and Dispose calls
                    // at the end.
                    _namePtr = Marshal.StringToHGlobalUni(Name);
                }

                return _namePtr;
            }
        }

        internal IntPtr TypePtr
        {
            get
            {
                var nameInt = this.TypeInteger;
                if (nameInt != 0)
                {
                    return new IntPtr(nameInt);
                }

                if (_typePtr == IntPtr.Zero)
                {
                    _typePtr = Marshal.StringToHGlobalUni(this.Type);
                }

                return _typePtr;
            }
        }

        internal void FreePtrs()
        {
            if (_namePtr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_namePtr);
                _namePtr = IntPtr.Zero;
            }

            if (_typePtr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_typePtr);
                _typePtr = IntPtr.Zero;
            }
        }

        public string TypeName
        {
            get
            {
                var type = ResourceType;

                if (type == ResourceType.RT_NAMED)
                {
                    return Type;
                }

                return type.ToString();
            }
        }

        public ResourceType ResourceType
        {
            get
            {
                return GetResourceType(Type);
            }
        }

        public byte[] Data
        {
            get
            {
                if (_dataLoaded)
                {
                    return _data;
                }

                _data = LoadData();
                _dataLoaded = true;

                return _data;
            }
            set
            {
                // Assigning content equal to _data is ignored, so the resource is not marked
                // changed. The comparison is against _data even before loading, so any non-null
                // value counts as a change then.
                if (Equals(_data, value))
                {
                    return;
                }

                _data = value;
                _dataChanged = true;
                _dataLoaded = true;
            }
        }

        private static bool Equals(byte[] left, byte[] right)
        {
            if (left == null)
            {
                return right == null;
            }

            // The same array reference short-circuits the byte-by-byte comparison.
            if (left.Equals(right))
            {
                return true;
            }

            if (right == null)
            {
                return false;
            }

            if (left.Length != right.Length)
            {
                return false;
            }

            for (int i = 0; i < left.Length; i++)
            {
                if (left[i] != right[i])
                {
                    return false;
                }
            }

            return true;
        }

        protected virtual byte[] LoadData()
        {
            return _file.LoadData(this);
        }

        public static ResourceType GetResourceType(string type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            if (type.Length > 0 && type.StartsWith("#", StringComparison.Ordinal))
            {
                // Strips the "#" and hands the number to Conversions.ChangeType, with RT_NAMED as
                // the second argument.
                return Conversions.ChangeType<ResourceType>(type.Substring(1), ResourceType.RT_NAMED);
            }

            // Any type not starting with "#" is a named (string) type.
            return ResourceType.RT_NAMED;
        }

        public override string ToString()
        {
            // For a named type "MYDATA" with name "#1" and language 1033, this gives
            // "MYDATA:#1:1033".
            return this.TypeName + ":" + this.Name + ":" + this.LangId.ToString();
        }

        public virtual void Dispose()
        {
            FreePtrs();
        }
    }
}
