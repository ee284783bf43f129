/*
 * The phases of a session, from menu and lobby through building and running to game over.
 */
namespace Deathrun
{
    public enum GameState
    {
        Menu,
        Loading,
        Lobby,
        AllReady,
        NotReady,
        StartGame,
        BuildTime,
        Running,
        BuilderWon,
        RunnerWon,
        RoundEnd,
        Gameover
    }
}
