/*
 * Keeps a static list of presence services and asks each one, in registration order, to update
 * presence. With none registered, nothing happens.
 */
using System.Collections.Generic;

public class PresenceManager
{
    static List<IPresenceService> services = new List<IPresenceService>();

    public static void RegisterPresenceService(IPresenceService service)
    {
        services.Add(service);
    }

    public static void UpdatePresence()
    {
        foreach (var service in services)
        {
            service.UpdatePresence();
        }
    }
}
