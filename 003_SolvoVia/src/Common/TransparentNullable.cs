namespace SolvoVia.Common
{
    /// <summary>
    /// A wrapper around one value that JSON writes as the bare value (see HungarianConverter.CanConvert).
    /// </summary>
    public interface TransparentNullable<TValue>
    {
    }
}
