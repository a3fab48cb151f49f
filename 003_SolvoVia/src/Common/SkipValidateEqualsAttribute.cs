using System;

namespace SolvoVia.Common
{
    /// <summary>
    /// Marks a class, or a field, that EqualityTest leaves out when it validates Equals and serialization.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class SkipValidateEqualsAttribute : Attribute
    {
    }
}
