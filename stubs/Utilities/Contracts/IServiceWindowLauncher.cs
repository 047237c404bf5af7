// Stand-in for the framework's process launcher contract (Utilities.Contracts).
namespace Torritix.DordeTor.Client.Utilities.Contracts
{
    public interface IServiceWindowLauncher
    {
        /// <summary>Starts the program; returns its exit code when waited for, else 0.</summary>
        int StartProcess(string fileName, string arguments, bool waitForExit = false, string workingDirectory = null, IDictionary<string, string> environment = null);

        /// <summary>Starts the program the arguments describe; false when it can't start or, waited for, fails.</summary>
        bool LaunchProcessAndReadStdOutput(ILaunchProcessArguments launchArguments, string processName = "");

        /// <summary>Activates the packaged app with the given launch arguments.</summary>
        void LaunchUWP(string packageFamilyName, string applicationId, string arguments);

        bool CheckAdminPrivilegesForCurrentUser();

        bool ValidateIfUserIsAdmin();

        bool CheckDordeTorAppWireElevated();
    }
}
