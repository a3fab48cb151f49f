using System;

namespace Mobile.Tools
{
    /// <summary>
    /// Holds a value and reports each assignment through DidChange.
    /// </summary>
    public class Bindable<T>
    {
        /// <summary>
        /// Set by the consumer that wants to hear of each assignment; unset, the setter calls nothing.
        /// </summary>
        public Action<T> DidChange;
        T pv_value = default;
        public T value
        {
            get { return pv_value; }
            set
            {
                // Every set fires, even when the new value equals the old one.
                pv_value = value;
                DidChange?.Invoke(pv_value);
            }
        }

        public Bindable(T p_value)
        {
            value = p_value;
        }
    }
}
