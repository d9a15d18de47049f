using System.IO;
using System.Linq;
using System.Threading.Tasks;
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
            Assert.Equal(6, lines.Length);
            Assert.Equal(new[] { "Executing: sleep 0.5", "Completed: sleep 0.5, exit code 0", "Executing: nosuchprogram" }, lines.Take(3));
            Assert.StartsWith("Completed: nosuchprogram, error: ", lines[3]);
            Assert.Contains("No such file or directory", lines[3]);
            Assert.Equal(new[] { "Executing: echo two", "Completed: echo two, exit code 0" }, lines.Skip(4));
        }

        [Fact]
        public void LogRollsOverIntoOldFileAtTheGivenSize()
        {
            string folder = NewFolder();
            FileLogger logger = new FileLogger(folder, 100);
            string first = new string('a', 40), second = new string('b', 40), third = new string('c', 40);

            logger.Log(first);
            logger.Log(second);
            logger.Log(third);

            string old = Assert.Single(Directory.GetFiles(folder, "*.old"));
            Assert.Matches(@"^log_\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d\.old$", Path.GetFileName(old));
            Assert.All(File.ReadAllLines(old), l => Assert.Matches(@"^\[[^\]]+\] [ab]{40}$", l));
            Assert.Equal(new[] { first, second }, Messages(old));
            Assert.Equal(new[] { third }, Messages(Path.Combine(folder, "log.txt")));
        }
    }
}
