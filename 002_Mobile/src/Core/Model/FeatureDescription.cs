/*
 * Base for purchasable features; the protected constructor limits creation to subclasses.
 */
using Mobile;

namespace Mobile.Core.Model
{
    public abstract class FeatureDescription : PurchaseDescription
    {
        protected FeatureDescription()
        {
        }
    }
}
