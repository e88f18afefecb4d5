using UnityEngine;

// UI events (buttons, loading fader, message boxes, pause menu ...).
// The bus itself is ListenersManager.
public class HudEventsManager : ListenersManager<HudEventsManager>
{
}
