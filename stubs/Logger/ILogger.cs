// Stand-in for the framework's logger contract (Logger).
namespace Torritix.DordeTor.Client.Logger
{
    /// <summary>
    /// Writes log lines for one source type.
    /// </summary>
    public interface ILogger
    {
        void Debug(string message);

        void Info(string message);

        void Error(string message);
    }
}
