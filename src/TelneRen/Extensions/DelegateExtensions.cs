/*
 * Four overloads cover Action, Action<T>, EventHandler and EventHandler<T>, and each skips the
 * call when the delegate is null, as it is when nothing is subscribed.
 */
using System;

namespace TelneRen.Extensions
{
    /// <summary>
    /// Invokes a delegate only when something is subscribed.
    /// </summary>
    public static class DelegateExtensions
    {
        /// <summary>
        /// The delegate arrives as a parameter, so the reference checked against null is the one
        /// invoked, even if the source field changes in between.
        /// </summary>
        public static void SafeInvoke(this Action action)
        {
            if (action != null)
            {
                action();
            }
        }

        public static void SafeInvoke<T>(this Action<T> action, T arg)
        {
            if (action != null)
            {
                action(arg);
            }
        }

        public static void SafeInvoke(this EventHandler handler, object sender, EventArgs args)
        {
            if (handler != null)
            {
                handler(sender, args);
            }
        }

        public static void SafeInvoke<T>(this EventHandler<T> handler, object sender, T args)
        {
            if (handler != null)
            {
                handler(sender, args);
            }
        }
    }
}
