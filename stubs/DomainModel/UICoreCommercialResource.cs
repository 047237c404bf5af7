// Stand-in for the framework's commercial UI text resources (DomainModel); the UI receives the resource names.
namespace Torritix.DordeTor.Client.DomainModel
{
    public static class UICoreCommercialResource
    {
        public static string SummaryDescription15 => nameof(SummaryDescription15);
        public static string TileHoverText_1 => nameof(TileHoverText_1);
        public static string TileHoverText_2 => nameof(TileHoverText_2);
        public static string TileHoverText_4 => nameof(TileHoverText_4);
    }
}
