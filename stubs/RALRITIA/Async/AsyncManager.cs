// Stand-in for RALRITIA.Async (the vendor's library is not available): runs work on background threads
// and remembers what is still running, so a second start of the same work can be skipped.
using System;
using System.Collections.Generic;
using System.Threading;
using RALRITIA.Common;

namespace RALRITIA.Async
{
    /// <summary>Handed to each piece of work.</summary>
    public class AsyncContext
    {
    }

    public class AsyncManager
    {
        private static readonly AsyncManager s_instance = new AsyncManager();
        private readonly object _locker = new object();
        // Work still running, by delegate (equal = same method and target), with the context of its run.
        private readonly List<KeyValuePair<Delegate, AsyncContext>> _running = new List<KeyValuePair<Delegate, AsyncContext>>();

        public static AsyncManager Instance
        {
            get { return s_instance; }
        }

        public void BeginInvoke(Action<AsyncContext> action)
        {
            Start(action, context => action(context));
        }

        public void BeginInvoke<T>(Action<AsyncContext, T> action, T arg)
        {
            Start(action, context => action(context, arg));
        }

        public bool IsRunning(Action<AsyncContext> action)
        {
            lock (_locker)
            {
                return _running.Exists(p => p.Key.Equals(action));
            }
        }

        /// <summary>Abandons the running invocation: it is no longer counted as running.</summary>
        public void StopInvoke(Action<AsyncContext> action)
        {
            lock (_locker)
            {
                _running.RemoveAll(p => p.Key.Equals(action));
            }
        }

        private void Start(Delegate key, Action<AsyncContext> body)
        {
            AsyncContext context = new AsyncContext();
            lock (_locker)
            {
                _running.Add(new KeyValuePair<Delegate, AsyncContext>(key, context));
            }

            Thread thread = new Thread(() =>
            {
                try
                {
                    body(context);
                }
                catch (Exception ex)
                {
                    Logger.Default.Error("异步任务异常", ex);
                }
                finally
                {
                    lock (_locker)
                    {
                        _running.RemoveAll(p => p.Value == context);
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
