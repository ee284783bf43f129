/*
 * Each nested Actions class owns one InputActionMap, fills it with its actions and bindings in its
 * constructor, and exposes them as properties. The three maps are created together with a
 * PlayerControls instance. They are enabled one by one through each wrapper's Enable, while
 * PlayerControls.Disable turns off all three at once.
 */
using UnityEngine.InputSystem;

// The wrapper of the project's input actions: the maps GlobalControls, PlayerMovement and
// BuilderControl with their actions and keyboard and mouse bindings.
public class PlayerControls
{
    /// <summary>
    /// Each PlayerControls instance builds its own three maps, so separate instances do not share
    /// action state.
    /// </summary>
    public GlobalControlsActions GlobalControls { get; } = new GlobalControlsActions();
    public PlayerMovementActions PlayerMovement { get; } = new PlayerMovementActions();
    public BuilderControlActions BuilderControl { get; } = new BuilderControlActions();

    public void Disable()
    {
        GlobalControls.Disable();
        PlayerMovement.Disable();
        BuilderControl.Disable();
    }

    /// <summary>
    /// Actions are added only in the subclass constructors, before any Enable, because the Input
    /// System refuses to add actions to an enabled map.
    /// </summary>
    public abstract class Actions
    {
        private readonly InputActionMap _map;

        protected Actions(string name)
        {
            _map = new InputActionMap(name);
        }

        /// <summary>
        /// Enable and Disable affect only this wrapper's map, not the other two.
        /// </summary>
        public void Enable() => _map.Enable();
        public void Disable() => _map.Disable();

        /// <summary>
        /// A null binding leaves the action unbound, so composites can be attached afterwards, as
        /// Movement and Scroll do.
        /// </summary>
        protected InputAction Add(string name, InputActionType type, string binding = null) =>
            _map.AddAction(name, type, binding);
    }

    public class GlobalControlsActions : Actions
    {
        public GlobalControlsActions() : base("GlobalControls")
        {
            Menu = Add("Menu", InputActionType.Button, "<Keyboard>/escape");
            Enter = Add("Enter", InputActionType.Button, "<Keyboard>/enter");
            SwitchSpectator = Add("SwitchSpectator", InputActionType.Button, "<Keyboard>/tab");
        }

        public InputAction Menu { get; }
        public InputAction Enter { get; }
        public InputAction SwitchSpectator { get; }
    }

    public class PlayerMovementActions : Actions
    {
        public PlayerMovementActions() : base("PlayerMovement")
        {
            // Movement and MouseLook pass every change through, the return to zero included.
            Movement = Add("Movement", InputActionType.PassThrough);
            // The 2DVector composite turns W, A, S and D into a Vector2 with each axis in −1 to 1.
            // In its default normalized mode, W plus D gives about (0.71, 0.71).
            Movement.AddCompositeBinding("2DVector")
                .With("Up", "<Keyboard>/w")
                .With("Down", "<Keyboard>/s")
                .With("Left", "<Keyboard>/a")
                .With("Right", "<Keyboard>/d");
            // The mouse delta is the pointer movement since the last update.
            MouseLook = Add("MouseLook", InputActionType.PassThrough, "<Mouse>/delta");
            Jump = Add("Jump", InputActionType.Button, "<Keyboard>/space");
            Sprint = Add("Sprint", InputActionType.Button, "<Keyboard>/leftShift");
            Sneak = Add("Sneak", InputActionType.Button, "<Keyboard>/leftCtrl");
            Interact = Add("Interact", InputActionType.Button, "<Keyboard>/e");
            Hello = Add("Hello", InputActionType.Button, "<Keyboard>/f");
        }

        public InputAction Movement { get; }
        public InputAction MouseLook { get; }
        public InputAction Jump { get; }
        public InputAction Sprint { get; }
        public InputAction Sneak { get; }
        public InputAction Interact { get; }
        public InputAction Hello { get; }
    }

    public class BuilderControlActions : Actions
    {
        public BuilderControlActions() : base("BuilderControl")
        {
            // The scroll wheel yields a Vector2, so readers take the component they need.
            RotateTrap = Add("RotateTrap", InputActionType.Value, "<Mouse>/scroll");
            Abort = Add("Abort", InputActionType.Button, "<Mouse>/rightButton");
            Place = Add("Place", InputActionType.Button, "<Mouse>/leftButton");
            Delete = Add("Delete", InputActionType.Button, "<Keyboard>/delete");
            // The builder camera's direction along the course: -1, 0 or 1.
            Scroll = Add("Scroll", InputActionType.Value);
            // With the 1DAxis default, A alone gives −1, D alone gives 1, and both or neither give
            // 0. A and D are also Movement keys, so they act in both maps when both are enabled.
            Scroll.AddCompositeBinding("1DAxis")
                .With("Negative", "<Keyboard>/a")
                .With("Positive", "<Keyboard>/d");
        }

        public InputAction RotateTrap { get; }
        public InputAction Abort { get; }
        public InputAction Place { get; }
        public InputAction Delete { get; }
        public InputAction Scroll { get; }
    }
}
