namespace SolvoVia.Web
{
    /// <summary>
    /// An RPC parameter that can tell whether it is complete enough to be sent.
    /// </summary>
    public interface IRpcParameterValidation
    {
        bool IsValid();
    }
}
