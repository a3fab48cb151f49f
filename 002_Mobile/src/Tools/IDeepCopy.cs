/*
 * Contract for types that return a deep copy, typed as T.
 */
namespace Mobile.Tools
{
    public interface IDeepCopy<T>
    {
        T DeepCopy();
    }
}
