/*
 * Abstract sink that receives each message to be logged.
 */
namespace HotFinder
{
	public abstract class LogBase
	{
		public abstract void Log(string message);
	}
}
