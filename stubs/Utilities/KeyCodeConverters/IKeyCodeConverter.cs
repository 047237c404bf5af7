// Stand-in for the framework's key code converter contract (Utilities.KeyCodeConverters); the plug-in only registers it.
namespace Torritix.DordeTor.Client.Utilities.KeyCodeConverters
{
    public interface IKeyCodeConverter
    {
    }
}
