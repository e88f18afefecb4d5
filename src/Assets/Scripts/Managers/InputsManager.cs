using UnityEngine;

// Input events. The game's scripts read UnityEngine.Input themselves, so this bus only keeps
// itself clean (RemoveRedundancies at boot); the bus itself is ListenersManager.
public class InputsManager : ListenersManager<InputsManager>
{
}
