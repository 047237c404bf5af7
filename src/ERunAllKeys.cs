namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Enum for run all keys
    /// </summary>
    public enum ERunAllKeys
    {
        /// <summary>
        /// TileName
        /// </summary>
        TileName,

        /// <summary>
        /// TotalTileCount
        /// </summary>
        TotalTileCount,

        /// <summary>
        /// CurrentTile
        /// </summary>
        CurrentTile,

        /// <summary>
        /// EndTile
        /// </summary>
        EndTile
    }
}
