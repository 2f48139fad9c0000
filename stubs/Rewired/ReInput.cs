// Stand-in for Rewired.ReInput: Rewired is ready, with no device connected but the keyboard and mouse, which
// always exist, and the joysticks a test connects (ConnectJoystick / DisconnectJoystick, stand-in only), which
// raise the controller events. Players are made when first asked for.
using System;
using System.Collections.Generic;

namespace Rewired
{
    public sealed class ControllerStatusChangedEventArgs : EventArgs
    {
        internal ControllerStatusChangedEventArgs(Controller controller) { controllerId = controller.id; controllerType = controller.type; }

        public int controllerId { get; }
        public ControllerType controllerType { get; }
    }

    public static class ReInput
    {
        internal static readonly Keyboard keyboard = new Keyboard();
        internal static readonly Mouse mouse = new Mouse();
        private static readonly Dictionary<int, Player> playerList = new Dictionary<int, Player>();
        private static readonly List<Joystick> joysticks = new List<Joystick>();
        internal static Controller lastActive;

        /// <summary>
        /// Always true here, while in Rewired it is false until Rewired has initialized.
        /// </summary>
        public static bool isReady => true;
        public static ConfigHelper configuration { get; } = new ConfigHelper();
        public static ControllerHelper controllers { get; } = new ControllerHelper();
        public static PlayerHelper players { get; } = new PlayerHelper();

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;
        public static event Action InputSourceUpdateEvent;

        // Releases every action of every player.
        public static void Reset()
        {
            foreach (var p in playerList.Values) p.Clear();
        }

        // Stand-in only: plugs in a joystick of the given name, assigned to player 0 if joysticks are auto-assigned.
        public static Joystick ConnectJoystick(string name)
        {
            var joystick = new Joystick(joysticks.Count == 0 ? 0 : joysticks[joysticks.Count - 1].id + 1, name);
            joysticks.Add(joystick);
            if (configuration.autoAssignJoysticks) players.GetPlayer(0).controllers.AddController(joystick, false);
            ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(joystick));
            return joystick;
        }

        // Stand-in only: unplugs a joystick.
        public static void DisconnectJoystick(Joystick joystick)
        {
            var args = new ControllerStatusChangedEventArgs(joystick);
            ControllerPreDisconnectEvent?.Invoke(args);
            joysticks.Remove(joystick);
            joystick.isConnected = false;
            controllers.RemoveControllerFromAllPlayers(joystick);
            foreach (var p in playerList.Values) if (p.controllers.lastActive == joystick) p.controllers.lastActive = null;
            if (lastActive == joystick) lastActive = null;
            ControllerDisconnectedEvent?.Invoke(args);
        }

        public sealed class ConfigHelper
        {
            internal ConfigHelper() { }
            public bool autoAssignJoysticks { get; set; } = true;
        }

        public sealed class ControllerHelper
        {
            internal ControllerHelper() { }

            public IList<Joystick> Joysticks => new List<Joystick>(joysticks);
            public IList<CustomController> CustomControllers => new List<CustomController>();
            public Controller GetLastActiveController() => lastActive;

            /// <summary>
            /// includeSystemPlayer is ignored because there is no System player here; in Rewired,
            /// true also removes the controller from that player.
            /// </summary>
            public void RemoveControllerFromAllPlayers(Controller controller, bool includeSystemPlayer = true)
            {
                foreach (var p in playerList.Values) p.controllers.RemoveController(controller);
            }
        }

        public sealed class PlayerHelper
        {
            internal PlayerHelper() { }

            public Player GetPlayer(int playerId)
            {
                // Any id makes a new player here, whereas Rewired has only the players its
                // configuration defines and gives null for other ids.
                if (!playerList.TryGetValue(playerId, out var p)) playerList[playerId] = p = new Player();
                return p;
            }
        }
    }
}
