using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class Crane : Photon.MonoBehaviour
{
    private Animator _animator;

    private void Awake()
    {
        _animator = GetComponent<Animator>();
    }

    private void Start()
    {
        // Starts after 1 second and repeats every 5 seconds; only the master client sends.
        InvokeRepeating("SendData", 1, 5);
    }

    private void SendData()
    {
        if (PhotonNetwork.isMasterClient)
        {
            photonView.RPC("SetAnimation", PhotonTargets.Others, _animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
        }
    }

    [PunRPC]
    public void SetAnimation(float masterTime)
    {
        var localTime = _animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
        // Ratio of local to master progress; a resync happens only outside 1% drift. With masterTime
        // of 0 the ratio is infinite or NaN; NaN fails both tests and skips the resync.
        var ratio = localTime / masterTime;
        if (ratio > 1.01f || ratio < 0.99f)
        {
            _animator.Play("Crane", 0, masterTime);
        }
    }
}
