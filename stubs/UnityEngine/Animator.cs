// Stand-in for UnityEngine.Animator and its small types: keeps its parameters and runs the plain state machine of
// its RuntimeAnimatorController (one layer; transitions are instant; a state's event is sent to the behaviours of
// the animator's object on entering it, like an animation event; the objects its animation shows or hides are set so
// while it plays); no pose is evaluated, but a state may move the root forward at the speed that a float parameter
// holds (a locomotion blend tree), reported as deltaPosition to OnAnimatorMove, which the animator's object receives
// each frame. Deactivating the animator's object resets it.
// The player loop advances it each frame through its Update message.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public int nameHash { get; internal set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    public struct AnimatorStateInfo
    {
        private int shortNameHash;
        public int fullPathHash { get; private set; }
        public int tagHash { get; private set; }
        public float normalizedTime { get; private set; }
        public float length { get; private set; }

        internal AnimatorStateInfo(RuntimeAnimatorController.State state, float time)
        {
            shortNameHash = Animator.StringToHash(state.name);
            fullPathHash = Animator.StringToHash("Base Layer." + state.name);
            tagHash = Animator.StringToHash(state.tag ?? "");
            length = state.length;
            normalizedTime = time / state.length;
        }

        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return fullPathHash != 0 && (hash == shortNameHash || hash == fullPathHash);
        }

        public bool IsTag(string tag) => fullPathHash != 0 && Animator.StringToHash(tag) == tagHash;
    }

    public struct AnimatorTransitionInfo
    {
        public float normalizedTime => 0f;
    }

    public class Animator : Behaviour
    {
        [SerializeField] private RuntimeAnimatorController controller;
        [NonSerialized] private Dictionary<int, (AnimatorControllerParameterType type, float value)> values;
        [NonSerialized] private Dictionary<int, float> layerWeights;
        [NonSerialized] private RuntimeAnimatorController.State state;
        [NonSerialized] private float stateTime;

        [field: SerializeField] public bool applyRootMotion { get; set; }
        [field: SerializeField] public float speed { get; set; } = 1f;
        [field: SerializeField] public AnimatorUpdateMode updateMode { get; set; }
        [NonSerialized] private Vector3 rootMotion;
        public Vector3 deltaPosition => rootMotion;
        /// <summary>
        /// Always identity here; Unity gives the root rotation of the frame.
        /// </summary>
        public Quaternion deltaRotation => Quaternion.identity;
        /// <summary>
        /// At most 1 here; Unity counts every layer of the controller.
        /// </summary>
        public int layerCount => controller != null ? 1 : 0;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => controller;
            set { controller = value; Rebind(); }
        }

        // Stand-in only: the controller named after the component's class or its nearest base class that
        // data/Controllers holds (null if none); given to the Animator of a blank placeholder prefab.
        public static RuntimeAnimatorController ControllerFor(Type componentType)
        {
            for (Type t = componentType; t != null; t = t.BaseType)
            {
                var found = RuntimeAnimatorController.Load(t.Name);
                if (found != null) return found;
            }
            return null;
        }

        // Unity's hash of a name: CRC-32 of its UTF-8 bytes.
        public static int StringToHash(string name) => (int)ImageConversion.Crc32(Encoding.UTF8.GetBytes(name));

        private Dictionary<int, (AnimatorControllerParameterType type, float value)> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<int, (AnimatorControllerParameterType, float)>();
                    if (controller != null)
                        foreach (var p in controller.parameters) values[StringToHash(p.name)] = (p.type, 0f);
                }
                return values;
            }
        }

        private RuntimeAnimatorController.State State
        {
            get
            {
                if (state == null && controller != null)
                    state = controller.states.Find(s => s.name == controller.defaultState) ?? (controller.states.Count > 0 ? controller.states[0] : null);
                return state;
            }
        }

        /// <summary>
        /// A parameter the controller doesn't define is added here on first set, where Unity leaves
        /// it out and logs a warning that it does not exist.
        /// </summary>
        private void Set(int id, AnimatorControllerParameterType type, float value) =>
            Values[id] = (Values.TryGetValue(id, out var p) ? p.type : type, value);

        private float Get(int id) => Values.TryGetValue(id, out var p) ? p.value : 0f;

        public void SetBool(int id, bool value) => Set(id, AnimatorControllerParameterType.Bool, value ? 1f : 0f);
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetTrigger(int id) => Set(id, AnimatorControllerParameterType.Trigger, 1f);
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => Set(id, AnimatorControllerParameterType.Trigger, 0f);
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void SetFloat(int id, float value) => Set(id, AnimatorControllerParameterType.Float, value);
        public void SetInteger(int id, int value) => Set(id, AnimatorControllerParameterType.Int, value);
        public bool GetBool(int id) => Get(id) != 0f;
        public float GetFloat(int id) => Get(id);
        public int GetInteger(int id) => (int)Get(id);

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var list = new List<AnimatorControllerParameter>();
                foreach (var p in Values) list.Add(new AnimatorControllerParameter { nameHash = p.Key, type = p.Value.type });
                return list.ToArray();
            }
        }

        public float GetLayerWeight(int layerIndex) =>
            layerWeights != null && layerWeights.TryGetValue(layerIndex, out float w) ? w : (layerIndex == 0 ? 1f : 0f);

        public void SetLayerWeight(int layerIndex, float weight) => (layerWeights ??= new Dictionary<int, float>())[layerIndex] = weight;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            layerIndex == 0 && State != null ? new AnimatorStateInfo(State, stateTime) : default;

        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) => default;

        /// <summary>
        /// Always false here, since transitions switch state at once; Unity gives true while a
        /// transition blends.
        /// </summary>
        public bool IsInTransition(int layerIndex) => false;

        public void Play(string stateName) => Play(StringToHash(stateName), -1, 0f);
        public void Play(string stateName, int layer) => Play(StringToHash(stateName), layer, 0f);
        public void Play(int stateNameHash) => Play(stateNameHash, -1, 0f);

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            // A layer above 0 plays nothing here, where Unity plays the state on that layer.
            var target = layer <= 0 ? controller?.FindState(stateNameHash) : null;
            if (target == null) return;
            state = target;
            stateTime = float.IsFinite(normalizedTime) ? normalizedTime * target.length : 0f;
            if (target.@event != null)
                foreach (Component c in gameObject.components.ToArray()) if (c is MonoBehaviour)
                    if (target.intParameter is int arg) Messages.Send(c, target.@event, arg); else Messages.Send(c, target.@event);
        }

        public void Rebind()
        {
            values = null;
            state = null;
            stateTime = 0f;
        }

        // Like the engine, an animator whose object is deactivated starts again from its default state and values.
        private void OnDisable()
        {
            if (!gameObject.activeInHierarchy) Rebind();
        }

        private void Update()
        {
            if (State == null) return;
            SetActiveObjects();
            // AnimatePhysics steps with the frame delta here, where Unity advances such an
            // animator in the physics step.
            float delta = (updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * speed;
            stateTime += delta;
            rootMotion = state.rootMotion != null ? transform.forward * Get(StringToHash(state.rootMotion)) * delta : Vector3.zero;
            foreach (Component c in gameObject.components.ToArray()) if (c is MonoBehaviour) Messages.Send(c, "OnAnimatorMove");
            float normalizedTime = stateTime / state.length;
            foreach (var t in controller.transitions)
            {
                if (t.from != "Any" && t.from != state.name) continue;
                if (t.exitTime.HasValue && normalizedTime < t.exitTime.Value) continue;
                if (!t.conditions.TrueForAll(Holds)) continue;
                foreach (var c in t.conditions)
                    if (Values.TryGetValue(StringToHash(c.parameter), out var p) && p.type == AnimatorControllerParameterType.Trigger)
                        ResetTrigger(StringToHash(c.parameter));
                Play(StringToHash(t.to), 0, 0f);
                if (state != null) SetActiveObjects();
                return;
            }
        }

        // The objects that the state's animation shows or hides, as long as it plays.
        private void SetActiveObjects()
        {
            foreach (var pair in state.active)
                if (transform.Find(pair.Key) is Transform t) t.gameObject.SetActive(pair.Value);
        }

        private bool Holds(RuntimeAnimatorController.Condition c)
        {
            float v = Get(StringToHash(c.parameter));
            switch (c.mode)
            {
                case "If": return v != 0f;
                case "IfNot": return v == 0f;
                case "Greater": return v > c.threshold;
                case "Less": return v < c.threshold;
                case "Equals": return v == c.threshold;
                case "NotEqual": return v != c.threshold;
                default: return false;
            }
        }
    }
}
