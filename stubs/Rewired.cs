// Stand-in for Rewired, the input package: ReInput.players.GetPlayer gives a Player whose buttons
// and axes read the action values the host sets with Host.Action. A button reads down or up only in
// the frame its value changed. InputManager is the component EventSystemChecker looks for. Not
// Rewired's code; written from the game's calls.
using UnityEngine;

namespace Rewired
{
    public static class ReInput
    {
        public static readonly PlayerHelper players = new PlayerHelper();
    }

    public class PlayerHelper
    {
        private readonly Player player = new Player();
        public Player GetPlayer(int playerId) => player;
    }

    public class Player
    {
        public bool GetButton(string actionName) => InputState.Get("action:" + actionName) != 0;
        public bool GetButtonDown(string actionName) => InputState.Down("action:" + actionName);
        public bool GetButtonUp(string actionName) => InputState.Up("action:" + actionName);
        public float GetAxis(string actionName) => InputState.Get("action:" + actionName);
        public float GetAxisRaw(string actionName) => InputState.Get("action:" + actionName);
    }

    public class InputManager : MonoBehaviour { }
}
