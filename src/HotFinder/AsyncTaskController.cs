/*
 * Runs queued processes one at a time, in the order they were put. PutTask starts a process only
 * when the queue was empty. Otherwise the process waits until the running one exits, or fails to
 * start, and AsyncCallback dequeues it, raises TaskCompleted and starts the next. The running
 * process is always the queue head, and mQueue doubles as the lock for all queue access.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace HotFinder
{
	class AsyncTaskController
	{
		Object mTaskExecutingEventLock = new Object();
		Object mTaskCompletedEventLock = new Object();
		
		public event EventHandler<TaskExecutingEventArgs> TaskExecuting 
		{
			add 
			{
				lock (mTaskExecutingEventLock) 
				{ 
					this.TaskExecutingEventHandler += value;
				}
			}
			remove 
			{
				lock (mTaskExecutingEventLock) 
				{ 
					this.TaskExecutingEventHandler -= value;
				}
			}
		}
		
		protected EventHandler<TaskExecutingEventArgs> TaskExecutingEventHandler;
		
		/// <summary>
		/// Copying the delegate to a local first means a concurrent remove cannot null it between
		/// the check and the call.
		/// </summary>
		protected virtual void OnTaskExecuting(Process proc) 
		{
			EventHandler<TaskExecutingEventArgs> handler = TaskExecutingEventHandler;
			
			if (handler != null) 
			{
				handler(this, new TaskExecutingEventArgs{ Task = proc });
			}
		}
		
		public event EventHandler<TaskCompletedEventArgs> TaskCompleted 
		{
			add 
			{
				lock (mTaskCompletedEventLock) 
				{ 
					this.TaskCompletedEventHandler += value;
				}
			}
			remove 
			{
				lock (mTaskCompletedEventLock) 
				{ 
					this.TaskCompletedEventHandler -= value;
				}
			}
		}
		
		protected EventHandler<TaskCompletedEventArgs> TaskCompletedEventHandler;
		
		protected virtual void OnTaskCompleted(Process proc, Exception error) 
		{
			EventHandler<TaskCompletedEventArgs> handler = TaskCompletedEventHandler;
			
			if (handler != null) 
			{
				handler(this, new TaskCompletedEventArgs{ Task = proc, Error = error});
			}
		}
		
		Queue<Process> mQueue = new Queue<Process>();

		public AsyncTaskController()
		{
		}
		
		public void PutTask(Process proc) 
		{
			lock (mQueue)
			{
				mQueue.Enqueue(proc);
				
				// A count of 1 means nothing was running. Putting A starts it; putting B while A
				// runs gives 2, so B waits for A's callback.
				if (mQueue.Count == 1)
				{
					NextTask();
				}
			}
		}
		
		void NextTask()
		{
			// Peek leaves the task at the head while it runs, so AsyncCallback can dequeue it
			// later; callers already hold the mQueue lock.
			Process task = mQueue.Peek();
			
			OnTaskExecuting(task);
			
			try 
			{
				task.EnableRaisingEvents = true;
				// Exited fires on a thread-pool thread; AsyncCallback locks mQueue there.
				task.Exited += (s, e) => AsyncCallback(null);

				task.Start();
			}
			catch(Exception ex) 
			{
				// Any failure while setting up or starting ends the task at once, with Error set;
				// a normal exit reports null.
				AsyncCallback(ex);
			}			
		}
		
		private bool AsyncCallback(Exception ex)
		{
			lock (mQueue)
			{
				if (mQueue.Count > 0) 
				{
					Process task = mQueue.Dequeue();
					// Handlers run while the queue lock is held.
					OnTaskCompleted(task, ex);
				}

				if (mQueue.Count > 0)
				{
					NextTask();
				}
			}
			
			return true;
		}
	}
	
	class TaskCompletedEventArgs: EventArgs
	{
		public Process Task;
		public Exception Error;
	}
	
	class TaskExecutingEventArgs: EventArgs
	{
		public Process Task;	
	}	
}
