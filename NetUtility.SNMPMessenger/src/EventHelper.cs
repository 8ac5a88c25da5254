/*
 * Raises events so that one failing subscriber cannot stop the rest: each delegate in the
 * invocation list is called on its own and its exception is dropped. The async form runs that same
 * loop on a thread-pool thread.
 */
using System;

namespace NetUtility.SNMPMessenger
{
    internal static class EventHelper
    {
        public static void InvokeSafe<TArg>(this EventHandler<TArg> eventDelegate, object sender, TArg arg) where TArg : EventArgs
        {
            EventHandler<TArg> handler = eventDelegate;
            if (handler != null)
            {
                Array.ForEach(handler.GetInvocationList(), delegate(Delegate d)
                {
                    try
                    {
                        ((EventHandler<TArg>)d)(sender, arg);
                    }
                    catch { }
                });
            }
        }

        public static void InvokeAsync<TArg>(this EventHandler<TArg> eventDelegate, object sender, TArg arg) where TArg : EventArgs
        {
            // Returns at once without waiting; handlers later run in subscription order, and any
            // exceptions they throw are discarded.
            System.Threading.Tasks.Task.Run(() => InvokeSafe(eventDelegate, sender, arg));
        }
    }
}
