namespace ShellN
{
    /// <summary>
    /// Holds a native COM object; <see cref="ComObject{T}"/> gives it back typed.
    /// </summary>
    internal class ComObject
    {
        public ComObject(object comObject)
        {
            Object = comObject;
        }

        public object Object { get; }
    }
}
