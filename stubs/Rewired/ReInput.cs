// Stand-in for Rewired.ReInput: Rewired is ready, with no device connected (only the keyboard and mouse, which
// always exist). Players are made when first asked for; no controller event is raised.
using System;
using System.Collections.Generic;

namespace Rewired
{
    public sealed class ControllerStatusChangedEventArgs : EventArgs
    {
        public int controllerId { get; }
        public ControllerType controllerType { get; }
    }

    public static class ReInput
    {
        internal static readonly Keyboard keyboard = new Keyboard();
        internal static readonly Mouse mouse = new Mouse();
        private static readonly Dictionary<int, Player> playerList = new Dictionary<int, Player>();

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

        public sealed class ConfigHelper
        {
            internal ConfigHelper() { }
            public bool autoAssignJoysticks { get; set; } = true;
        }

        public sealed class ControllerHelper
        {
            internal ControllerHelper() { }

            public IList<Joystick> Joysticks => new List<Joystick>();
            public IList<CustomController> CustomControllers => new List<CustomController>();
            public Controller GetLastActiveController() => null;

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
                if (!playerList.TryGetValue(playerId, out var p)) playerList[playerId] = p = new Player();
                return p;
            }
        }
    }
}
