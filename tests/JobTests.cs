/*
 * Checks the hot-folder pieces end to end. The tests cover Main running three commands with a
 * missing program in the middle, the controller starting a task that is queued while the previous
 * task's completion handler is still running, and the logger moving a full log.txt into a
 * timestamped .old file. Log lines are compared after their bracketed time prefix is stripped.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using HotFinder;
using PDF2XLHotFolder;
using Xunit;

namespace Tests
{
    public class JobTests
    {
        private static string NewFolder()
        {
            return Directory.CreateTempSubdirectory().FullName;
        }

        // Messages without the "[time] " that FileLogger puts before each.
        private static string[] Messages(string file)
        {
            // For a line "[t] msg", IndexOf finds "] " and the +2 skips past it; a line without
            // that marker gives -1, so Substring(1) drops only the first character.
            return File.ReadAllLines(file).Select(l => l.Substring(l.IndexOf("] ") + 2)).ToArray();
        }

        [Fact]
        public async Task CommandsRunOneAtATimeAndAFailedStartDoesNotStallTheQueue()
        {
            string folder = NewFolder();

            // A stalled queue never returns, so wait a bounded time.
            Task<int> run = Task.Run(() => Program.Main(new[] { folder, "sleep 0.5", "nosuchprogram", "echo two" }));
            Assert.Same(run, await Task.WhenAny(run, Task.Delay(30000)));
            Assert.Equal(0, await run);

            string[] lines = Messages(Path.Combine(folder, "log.txt"));
            // Six lines are one Executing and one Completed entry per command, in order, which
            // shows that no command starts before the previous one has completed.
            Assert.Equal(6, lines.Length);
            Assert.Equal(new[] { "Executing: sleep 0.5", "Completed: sleep 0.5, exit code 0", "Executing: nosuchprogram" }, lines.Take(3));
            Assert.StartsWith("Completed: nosuchprogram, error: ", lines[3]);
            Assert.Contains("No such file or directory", lines[3]);
            Assert.Equal(new[] { "Executing: echo two", "Completed: echo two, exit code 0" }, lines.Skip(4));
        }

        [Fact]
        public void ATaskQueuedWhileTheLastOneCompletesStartsOnce()
        {
            AsyncTaskController controller = new AsyncTaskController();
            ManualResetEventSlim firstCompleting = new ManualResetEventSlim(), secondCompleted = new ManualResetEventSlim();
            int executing = 0;

            controller.TaskExecuting += (s, e) => Interlocked.Increment(ref executing);
            controller.TaskCompleted += (s, e) =>
            {
                // The first task's handler is still running when the next task is queued.
                if (!firstCompleting.IsSet)
                {
                    firstCompleting.Set();
                    Thread.Sleep(200);
                }
                else
                {
                    secondCompleted.Set();
                }
            };

            controller.PutTask(new Process { StartInfo = new ProcessStartInfo("true") });
            Assert.True(firstCompleting.Wait(10000));
            // This task is queued while the first task's handler is inside its 200 ms pause; an
            // executing count of exactly 2 shows it started once, not twice and not never.
            controller.PutTask(new Process { StartInfo = new ProcessStartInfo("sleep", "1") });

            Assert.True(secondCompleted.Wait(10000));
            Assert.Equal(2, executing);
        }

        [Fact]
        public void LogRollsOverIntoOldFileAtTheGivenSize()
        {
            string folder = NewFolder();
            FileLogger logger = new FileLogger(folder, 100);
            string first = new string('a', 40), second = new string('b', 40), third = new string('c', 40);

            logger.Log(first);
            logger.Log(second);
            // Each line is 40 characters plus the time prefix and newline, so the first two lines
            // together pass the 100-byte limit and the third is expected in a fresh log.txt.
            logger.Log(third);

            string old = Assert.Single(Directory.GetFiles(folder, "*.old"));
            Assert.Matches(@"^log_\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d\.old$", Path.GetFileName(old));
            Assert.All(File.ReadAllLines(old), l => Assert.Matches(@"^\[[^\]]+\] [ab]{40}$", l));
            Assert.Equal(new[] { first, second }, Messages(old));
            Assert.Equal(new[] { third }, Messages(Path.Combine(folder, "log.txt")));
        }
    }
}
