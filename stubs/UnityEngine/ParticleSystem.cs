// Stand-in for UnityEngine.ParticleSystem (with its main and emission modules) and ParticleSystemRenderer: the
// system holds its values (the modules read and write them on the system, as in Unity); no particle is made.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        [SerializeField] private float simulationSpeed = 1f;
        [SerializeField] private float rateOverTimeMultiplier = 1f;

        public struct MainModule
        {
            private readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public float simulationSpeed { get => system.simulationSpeed; set => system.simulationSpeed = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public float rateOverTimeMultiplier { get => system.rateOverTimeMultiplier; set => system.rateOverTimeMultiplier = value; }
        }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        public void Play() { }
        public void Clear() { }
        public void Simulate(float t, bool withChildren, bool restart) { }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }
}
