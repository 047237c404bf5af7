// Stand-in for the framework's UI helper launcher contract (Utilities.Contracts).
namespace Torritix.DordeTor.Client.Utilities.Contracts
{
    public interface IApplicationUtility
    {
        /// <summary>Runs the UI helper of the folder without a window; gives its output and whether it succeeded.</summary>
        (string Output, bool Status) LaunchUIHelper(string helperFolder, string arguments, bool waitForExit);

        /// <summary>Runs the UI helper of the folder with its window shown; gives its output and whether it succeeded.</summary>
        (string Output, bool Status) LaunchShowUIHelper(string helperFolder, string arguments, bool waitForExit);
    }
}
