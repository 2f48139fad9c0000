// Stand-in for UnityEngine.RuntimeAnimatorController: the plainest animator controller, read from the data asset
// data/Controllers/<Name>.json:
//   { "parameters": [ { "name": "IsVisible", "type": "Bool" } ],            (optional; Float, Int, Bool or Trigger)
//     "default": "StateA",
//     "states": [ { "name": "StateA", "tag": "", "length": 1, "event": "Method", "active": { "Child": false } } ],
//                                                                     (tag, length (seconds), event and active
//                                                                      optional: a method sent to the animator's
//                                                                      object on entering the state; the objects,
//                                                                      by path from the animator, that the state
//                                                                      shows or hides while it plays; "rootMotion":
//                                                                      a float parameter, the speed at which the
//                                                                      state moves the root forward; "intParameter":
//                                                                      the int the event's method takes)
//     "transitions": [ { "from": "StateA" or "Any", "to": "StateB",
//                        "conditions": [ { "parameter": "IsVisible", "mode": "If", "threshold": 0 } ],
//                        "exitTime": 0.9 } ] }                             (exitTime optional, in normalized time)
// Condition modes: If, IfNot (bool/trigger), Greater, Less, Equals, NotEqual (against threshold).
// Transitions are tried in file order; the first whose conditions hold is taken, at once.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        public class Parameter { public string name; public AnimatorControllerParameterType type; }
        public class State { public string name; public string tag = ""; public float length = 1f; public string @event; public int? intParameter; public Dictionary<string, bool> active = new Dictionary<string, bool>(); public string rootMotion; }
        public class Condition { public string parameter; public string mode; public float threshold; }
        public class Transition { public string from; public string to; public List<Condition> conditions = new List<Condition>(); public float? exitTime; }

        public List<Parameter> parameters = new List<Parameter>();
        [JsonProperty("default")] public string defaultState;
        public List<State> states = new List<State>();
        public List<Transition> transitions = new List<Transition>();

        private static readonly Dictionary<string, RuntimeAnimatorController> loaded = new Dictionary<string, RuntimeAnimatorController>(StringComparer.OrdinalIgnoreCase);

        // Stand-in only: the controller data/Controllers/<name>.json (name without extension, any case); null if none.
        public static RuntimeAnimatorController Load(string name)
        {
            if (loaded.TryGetValue(name, out var controller)) return controller;
            string dir = Path.Combine(Application.streamingAssetsPath, "Controllers");
            if (Directory.Exists(dir))
                foreach (string file in Directory.GetFiles(dir, "*.json"))
                    if (string.Equals(Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase))
                    {
                        controller = JsonConvert.DeserializeObject<RuntimeAnimatorController>(File.ReadAllText(file));
                        controller.name = Path.GetFileNameWithoutExtension(file);
                    }
            // A name with no file is cached as null too, so a file added later under that name is
            // not read.
            return loaded[name] = controller;
        }

        internal State FindState(int hash) => states.Find(s => Animator.StringToHash(s.name) == hash || Animator.StringToHash("Base Layer." + s.name) == hash);
    }
}
