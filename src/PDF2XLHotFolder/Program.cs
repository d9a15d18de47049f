/*
 * Starts each command given after the log folder as a process through an AsyncTaskController, logs
 * every start and finish through a FileLogger, and blocks until each command has reported
 * completion. A CountdownEvent sized to the command count is signalled once per TaskCompleted
 * event, so Main returns only after that many completions. Both handlers are attached before any
 * task is queued, so no event can fire before there is a handler to receive it.
 */
using System;
using System.Diagnostics;
using System.Threading;
using HotFinder;

namespace PDF2XLHotFolder
{
    public static class Program
    {
        /// <summary>
        /// Usage: PDF2XLHotFolder &lt;log folder&gt; &lt;command&gt; [&lt;command&gt; ...]
        /// Runs the commands one at a time and logs each step to log.txt in the log folder.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: PDF2XLHotFolder <log folder> <command> [<command> ...]");
                return 1;
            }

            FileLogger logger = new FileLogger(args[0], 1048576);
            AsyncTaskController controller = new AsyncTaskController();
            CountdownEvent pending = new CountdownEvent(args.Length - 1);

            controller.TaskExecuting += (s, e) => logger.Log("Executing: " + CommandOf(e.Task));
            controller.TaskCompleted += (s, e) =>
            {
                logger.Log("Completed: " + CommandOf(e.Task) + (e.Error != null ? ", error: " + e.Error.Message : ", exit code " + e.Task.ExitCode));
                pending.Signal();
            };

            for (int i = 1; i < args.Length; i++)
            {
                // Splits at the first space only, so "sleep 0.5" gives the program "sleep" with
                // arguments "0.5", and a command with no space gets empty arguments.
                string[] parts = args[i].Split(' ', 2);
                controller.PutTask(new Process { StartInfo = new ProcessStartInfo(parts[0], parts.Length > 1 ? parts[1] : "") });
            }

            pending.Wait();
            return 0;
        }

        private static string CommandOf(Process proc)
        {
            return (proc.StartInfo.FileName + " " + proc.StartInfo.Arguments).TrimEnd();
        }
    }
}
