// Stand-in for the framework's key code converter (Utilities.KeyCodeConverters); the plug-in only registers it.
namespace Torritix.DordeTor.Client.Utilities.KeyCodeConverters
{
    public class KeyCodeConverter : IKeyCodeConverter
    {
    }
}
