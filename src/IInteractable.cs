/*
 * Something that can be used, reporting whether use is allowed.
 */
namespace Deathrun
{
    public interface IInteractable
    {
        bool IsInteractable { get; }

        void Interact();
    }
}
