/*
 * Identifies the playable arenas with fixed integer values.
 */
namespace JALMENIA.Presentation.Level
{
    public enum ArenaId
    {
        PoolDay = 0,
        PentagonPlayground = 1,
    }
}
