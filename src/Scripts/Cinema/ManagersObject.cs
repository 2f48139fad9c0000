using UnityEngine;

public class ManagersObject : MonoBehaviour
{
    private static ManagersObject instance;

    private void Awake()
    {
        // prevent loading managers twice
        CheckGameState();
        if (instance != null && instance != this)
        {
            // Destroy takes effect at frame end; deactivating stops the duplicate and its children
            // at once.
            gameObject.SetActive(false);
            Destroy(gameObject);
        }
        else
        {
            // The first instance wins and persists across scene loads.
            instance = this;

            // remove from DontDestroyOnLoad scene if parented to one of the scenes
            transform.SetParent(null, false);
            // only one instance in the game
            DontDestroyOnLoad(gameObject);

            // load everything as a child of the manager object
            // necessary to prevent all manager like game controllers from running on wake
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(true);
            }
        }
    }
    private void CheckGameState()
    {
    }
}
