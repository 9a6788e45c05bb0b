/*
 * Exposes the base object's Object value cast to T.
 */
namespace ShellN;

internal class ComObject<T> : ComObject
{
    public ComObject(T comObject) : base(comObject)
    {
    }

    public new T Object => (T)base.Object;
}
