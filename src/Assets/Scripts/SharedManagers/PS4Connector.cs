/// <summary>
/// Presence calls reach this class but have no effect. The enum only lists the NP availability
/// states.
/// </summary>
public class PS4Connector : UnityEngine.MonoBehaviour, IPresenceService
{
    /// <summary>
    /// NP availability
    /// </summary>
    public enum PS4NPAvailability
    {
        /// <summary>
        /// Available
        /// </summary>
        Available,

        /// <summary>
        /// Not signed up for NP
        /// </summary>
        NotSignedUp,

        /// <summary>
        /// NP is available after the system software is updated
        /// </summary>
        RequiredPatch,

        /// <summary>
        /// Network error
        /// </summary>
        NetworkError,

        /// <summary>
        /// There are age restrictions placed on the application
        /// </summary>
        AgeRestriction,

        /// <summary>
        /// Unpredictable reason
        /// </summary>
        Other
    }

    #region IPresenceService
    /// <summary>
    /// Does nothing, so PresenceManager.UpdatePresence has no effect here.
    /// </summary>
    void IPresenceService.UpdatePresence()
    {
    }
    #endregion
}
