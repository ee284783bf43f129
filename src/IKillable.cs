/*
 * Something with a settable alive flag and a kill action.
 */
namespace Deathrun
{
    public interface IKillable
    {
        bool IsAlive { set; get; }
        void Kill();
    }
}
