using UnityEngine;

// Gameplay and car events (car controls, laps, ranking, race status ...).
// The bus itself is ListenersManager.
public class EventsManager : ListenersManager<EventsManager>
{
}
