/*
 * Logs one Junk quest analytics event, labelled with the name field, the first time the local
 * player's car body enters this trigger; triggered stays set, so later entries log nothing.
 */
using UnityEngine;

public class SendAnalytics : MonoBehaviour
{
    public string name;
    private bool triggered;
    private void OnTriggerEnter(Collider other)
    {
        if (triggered) return;
        if (PhotonNetwork.connected && PhotonNetwork.inRoom && other.tag == "carBody" && other.GetComponentInParent<PhotonView>().isMine)
        {
            triggered = true;
            GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
                                                    .SetEventCategory("Quest")
                                                    .SetEventAction("Junk")
                                                    .SetEventLabel(name));
        }
    }
}
