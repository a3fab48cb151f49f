/*
 * Passes an object or delegate through a WeakReference: FromObject wraps its argument, reads
 * Target straight back and returns it, and each typed overload casts that result to its own
 * delegate type.
 */
using System;

namespace Mobile.Extentions
{
    public static class WeakDelegate
    {
        /// <summary>
        /// A null argument gives a null Target, so FromObject and every typed overload return null
        /// for it.
        /// </summary>
        public static object FromObject(object strongObject)
        {
            return (new WeakReference(strongObject)).Target;
        }

        public static Action FromAction(Action action)
        {
            return (Action)FromObject(action);
        }
        public static Action<T> FromAction<T>(Action<T> action)
        {
            return (Action<T>)FromObject(action);
        }
        public static Func<T> FromFunc<T>(Func<T> func)
        {
            return (Func<T>)FromObject(func);
        }

        public static EventHandler FromEventHandler(EventHandler eventHander)
        {
            return (EventHandler)FromObject(eventHander);
        }
        public static EventHandler<TEventArgs> FromEventHandler<TEventArgs>(EventHandler<TEventArgs> eventHander)
        {
            return (EventHandler<TEventArgs>)FromObject(eventHander);
        }
    }
}
