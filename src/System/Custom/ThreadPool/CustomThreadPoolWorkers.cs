using System.Collections.Generic;
using System.Threading;

namespace System.Custom.ThreadPool
{
	/// <summary>
	/// Background worker threads that take queued tasks in order and hand each to runAction.
	/// </summary>
	public class CustomThreadPoolWorkers<T> : IDisposable
	{
		private readonly Queue<T> _tasks = new Queue<T>();
		private readonly List<Thread> _threads = new List<Thread>();
		private readonly Action<T> _runAction;
		private int _maxThreads;
		private bool _disposed;

		public CustomThreadPoolWorkers(int maxThreads, Action<T> runAction)
		{
			_runAction = runAction;
			SetThreadPool(maxThreads);
		}

		/// <summary>
		/// Starts workers up to maxThreads; surplus workers leave once their current task is done.
		/// </summary>
		public void SetThreadPool(int maxThreads)
		{
			lock (_tasks)
			{
				_maxThreads = maxThreads;
				while (_threads.Count < _maxThreads)
				{
					Thread thread = new Thread(Work);
					thread.IsBackground = true;
					thread.Name = "CustomThreadPoolWorker";
					_threads.Add(thread);
					thread.Start();
				}
				Monitor.PulseAll(_tasks);
			}
		}

		public void EnqueueTask(T task)
		{
			lock (_tasks)
			{
				_tasks.Enqueue(task);
				Monitor.Pulse(_tasks);
			}
		}

		/// <summary>
		/// Drops the tasks not yet started; the workers end after the task they are running.
		/// </summary>
		public void Dispose()
		{
			lock (_tasks)
			{
				_disposed = true;
				_tasks.Clear();
				Monitor.PulseAll(_tasks);
			}
		}

		private void Work()
		{
			while (true)
			{
				T task;
				lock (_tasks)
				{
					while (!_disposed && _tasks.Count == 0 && _threads.Count <= _maxThreads)
					{
						Monitor.Wait(_tasks);
					}
					if (_disposed || _threads.Count > _maxThreads)
					{
						_threads.Remove(Thread.CurrentThread);
						return;
					}
					task = _tasks.Dequeue();
				}
				_runAction(task);
			}
		}
	}
}
