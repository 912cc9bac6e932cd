// Stands in for Photon PUN classic's Photon.MonoBehaviour, the base of the client's Photon components,
// and for the GizmoType enum that ExitGames.Client.GUI.GizmoTypeDrawer (in src/) draws.
namespace Photon {
    public class MonoBehaviour : UnityEngine.MonoBehaviour {
    }
}

namespace ExitGames.Client.GUI {
    public enum GizmoType {
        WireSphere,
        Sphere,
        WireCube,
        Cube
    }
}
