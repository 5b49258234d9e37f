/*
 * Wraps one- and two-argument actions so that a burst of calls runs the action only once, for the
 * last call, after the given quiet period.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace JalleTro.Droid.Extensions
{
    public static class ActionExtensions
    {
        public static Action<T> Debounce<T>(this Action<T> func,
            int milliseconds)
        {
            // The counter is captured by the returned delegate, so every call through the same
            // debounced action shares it.
            int last = 0;
            return arg =>
            {
                // Each call takes a ticket number. With 300 ms, calls at 0 and 100 ms get tickets
                // 1 and 2. At 300 ms the first wakes, sees last is 2, and is skipped. The second
                // runs its action at 400 ms.
                int current = Interlocked.Increment(ref last);
                // The action runs inside the delay's continuation rather than on the caller's
                // thread, so handlers that touch views must marshal to the UI thread themselves.
                Task.Delay(milliseconds).ContinueWith(task =>
                {
                    if (current == last)
                        func(arg);
                    task.Dispose();
                });
            };
        }

        public static Action<T, T2> Debounce<T,T2>(this Action<T, T2> func,
            int milliseconds)
        {
            int last = 0;
            return (arg1,arg2) =>
            {
                int current = Interlocked.Increment(ref last);
                Task.Delay(milliseconds).ContinueWith(task =>
                {
                    if (current == last)
                        func(arg1,arg2);
                    task.Dispose();
                });
            };
        }
    }
}
