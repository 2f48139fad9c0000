// Stand-in for UnityEngine.Playables.PlayableDirector: plays no timeline.
namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour
    {
        /// <summary>
        /// Starts no timeline, unlike Unity.
        /// </summary>
        public void Play() { }
        public void Stop() { }
    }
}
