using UnityEngine;

public class BlobShadowController : MonoBehaviour {
	
	private Transform mTranform;
	
	// Use this for initialization
	void Start () {
        mTranform = transform;
    }
	
	// Update is called once per frame
	void Update () {

        // Keep the shadow above the car, facing down
        mTranform.position = mTranform.parent.position + Vector3.up * 8.246965f;
        // Points straight down, with the car's forward setting its spin, so it turns with the car.
        mTranform.rotation = Quaternion.LookRotation(-Vector3.up, mTranform.parent.forward);
    }
}
