// Stand-in for Unity's Input System: the callback context of an input action, whose phase the
// host sets.
namespace UnityEngine.InputSystem
{
    public sealed class InputAction
    {
        public struct CallbackContext
        {
            public bool performed { get; set; }
        }
    }
}
