/*
 * Carries one typed value as event arguments, set once at construction.
 */
using System;
using Mobile.Tools;

namespace Mobile.Core.Tools
{
    public class EventArgs<T> : System.EventArgs {
        public T Object { get; private set; }

        public EventArgs(T obj) {
            Object = obj;
        }
    }
}
