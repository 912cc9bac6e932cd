// Stands in for Photon PUN classic's PhotonHandler (global namespace): the component that runs the
// client each frame (here: delivers the events raised in the room) and pings the regions.
using System.Collections;
using UnityEngine;

public class PhotonHandler : MonoBehaviour {
    public static PhotonHandler SP;

    public static CloudRegionCode BestRegionCodeCurrently = CloudRegionCode.none;

    /** The best region found by the last ping, kept for later runs of the client. */
    public static CloudRegionCode BestRegionCodeInPreferences { get; set; } = CloudRegionCode.none;

    private void Update() {
        PhotonNetwork.DispatchEvents();
    }

    /** Pings one region a frame; every region is this process, answering at once. */
    public IEnumerator PingAvailableRegionsCoroutine(bool connectToBest) {
        BestRegionCodeCurrently = CloudRegionCode.none;
        Region best = null;
        foreach (Region region in PhotonNetwork.networkingPeer.AvailableRegions) {
            region.Ping = 0;
            if (best == null || region.Ping < best.Ping) {
                best = region;
            }
            yield return null;
        }
        BestRegionCodeCurrently = best.Code;
        BestRegionCodeInPreferences = best.Code;
    }
}
