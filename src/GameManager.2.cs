using UnityEngine;

namespace Deathrun
{
    public interface IKillable
    {
        bool IsAlive { set; get; }
        void Kill();
    }

    public interface IInteractable
    {
        bool IsInteractable { get; }

        void Interact();
    }

    public interface ICarryable
    {
        bool GetInGoal();
        
        /// <summary>
        /// Returns whether the pickup succeeded; newCarrier is the interaction that now holds the
        /// object.
        /// </summary>
        bool Pickup(Transform newParent, WorldInteraction newCarrier);

        bool Drop(Vector3 appliedForce);

        void TriggerLightReset(Transform resetPoint);
        void TriggerGoalReached();

        Rigidbody GetCurrentMainRigidbody();
    }

    /// <summary>
    /// BuilderWon and RunnerWon are separate results from RoundEnd and Gameover.
    /// </summary>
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
