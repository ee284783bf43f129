/*
 * Roles a player can take. Nothing has value zero, so it is the default.
 */
namespace Deathrun.Data
{
    public enum PlayerType
    {
        Nothing,
        Runner,
        Builder,
        Spectator
    }
}
