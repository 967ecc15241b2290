/*
 * Static front end that creates a CustomThreadPoolWorkers instance on the first RunAsync and
 * queues actions on it. Each action runs through RunAction, which catches and discards any
 * exception the action throws.
 */
using UnityEngine;

namespace System.Custom.ThreadPool
{
    public class CustomThreadPool
    {
        private static int _maxPooledThreads = 2;
        public static int maxPooledThreads
        {
            get
            {
                return _maxPooledThreads;
            }
            set
            {
                // Before the pool exists the value is only stored, and the first RunAsync
                // overwrites it.
                _maxPooledThreads = value;
                if (threadPool != null)
                {
                    threadPool.SetThreadPool(_maxPooledThreads);
                }
            }
        }
        public static CustomThreadPoolWorkers<Action> threadPool;

        private static int _processorCount;


        public static void RunAsync(Action a)
        {
            if (threadPool == null)
            {
                _processorCount = SystemInfo.processorCount;
                // The worker count is the processor count with a floor of 2, e.g. 1 core gives 2
                // workers and 8 cores give 8.
                _maxPooledThreads = Mathf.Max(_processorCount, 2);

                threadPool = new CustomThreadPoolWorkers<Action>(_maxPooledThreads, RunAction);
            }

            threadPool.EnqueueTask(a);
        }

        public static void Dispose()
        {
            if (threadPool != null)
                threadPool.Dispose();
            // Clearing the field lets the next RunAsync build a fresh pool.
            threadPool = null;
        }

        private static void RunAction(object a)
        {
            // Failures are swallowed, so a failing action reports nothing. An argument that is not
            // an Action is skipped by the null-conditional call.
            try {
                (a as Action)?.Invoke();
            }
            catch {
            }
        }
    }
}
