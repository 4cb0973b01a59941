/*
 * Drives a car-mounted weapon that works either as a minigun or as a rocket. For the minigun,
 * Update runs a heat cycle: held fire or auto fire spins the barrel up and builds heat. Once spin
 * is full, Shot fires at most every 0.2 seconds, and reaching the heat limit forces a cooldown
 * before firing resumes. Only the local owner casts hit rays and updates the heat bar, and Hit
 * reports barrel or car damage. For the rocket, InvokeReturn schedules RocketReturn, which resets
 * the launched part onto its mount.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class Weapon: MonoBehaviour
{
	public PhotonPlayer owner;
	public Vector3 position;
	public GameObject movingPart;

	[Space(5)]
	[Header ("Rocket")]
	public Collider rocketCol;
	public AudioSource soundLaunch;
	public ParticleSystem flameParticle;

	[Space(5)]
	[Header ("Minigun")]
	public bool isMinigun;
	/// <summary>
	/// Spin level from 0 to 1. Shots need full spin, and this value scales the barrel speed and the
	/// cycle sound.
	/// </summary>
	ObscuredFloat minigunRotating = 0;
    /// <summary>
    /// Heat measured in seconds of firing; reaching minigunMaxCooldown (8) triggers overheat.
    /// </summary>
    ObscuredFloat minigunCooldown = 0;
    ObscuredFloat minigunMaxCooldown = 8;
    /// <summary>
    /// While true, firing input only cools the gun until heat reaches 0.
    /// </summary>
    ObscuredBool minigunHeat = false;
    ObscuredBool autoFire = false;
	public ParticleSystem traceParticle, muzzleParticle;
	public AudioSource soundMinigunShoot, soundMinigunCycle, soundMinigunHeat;
	public float minPitch, maxPitch;
	public float minVolume, maxVolume;
	float rotation;
	ObscuredFloat lastShot;
	public bool pressed;
	RaycastHit hit;
	bool isHit;
	int layerMask;


	void Start()
	{
		// Raycasts skip layers 17, 19 and 29; every other layer can be hit.
		layerMask = ~(1 << 17 | 1 << 19 | 1 << 29);
	}


	public void InvokeReturn()
	{
		// The rocket resets 7 seconds after this call, whatever it hit.
		Invoke("RocketReturn", 7f);
	}


	public void RocketReturn()
	{
		flameParticle.Stop();
		flameParticle.gameObject.SetActive(false);
		// The Rigidbody is removed to stop physics before the part snaps back to its stored local
		// position and rotation.
		Destroy(movingPart.GetComponent<Rigidbody>());
		rocketCol.enabled = false;
		movingPart.transform.localPosition = position;
		movingPart.transform.localRotation = Quaternion.identity;
	}


	public void MinigunReturn()
	{
		autoFire = false;
		pressed = false;
	}


    void Update()
    {
        if (isMinigun)
        {
            if (pressed || autoFire)
            {
                if (minigunHeat)
                {
					// While overheated with fire held, heat falls at twice real time: from 8 it
					// reaches 0 after 4 seconds, and then minigunHeat clears. Auto fire is
					// switched off here, so overheating ends the auto-fire toggle.
					minigunCooldown -= Mathf.Clamp(Time.deltaTime * 2, 0 , minigunMaxCooldown);
					minigunRotating = Mathf.Clamp01(minigunRotating - Time.deltaTime);
                    if (minigunCooldown <= 0)
                    {
                        minigunHeat = false;
                    }
                    autoFire = false;
                    soundMinigunShoot.Stop();
                }
                else
                {
                    minigunCooldown += Time.deltaTime;
                    minigunRotating = Mathf.Clamp01(minigunRotating + Time.deltaTime);
                    // Spin rises by deltaTime, so from rest a shot needs 1 second of spin-up. The
                    // exact test against 1 works because Clamp01 returns exactly 1 at the top.
                    if (minigunRotating == 1 && minigunCooldown < minigunMaxCooldown)
                    {
                        if (lastShot + 0.2f < Time.time)
                        {
                            Shot();
                        }
                    }
                    else
                    {
                        if(soundMinigunShoot.isPlaying)
					    {
						    soundMinigunShoot.Stop();
					    }
                    }
                    // Heat rises one unit per second of held fire, so a cold gun overheats after 8
                    // seconds: about 7 seconds of shooting at up to 5 shots per second after
                    // spin-up.
                    if(minigunCooldown >= minigunMaxCooldown)
                    {
                        soundMinigunHeat.Play();
                        minigunHeat = true;
                    }
                }
            }
            else if (minigunCooldown > 0 || minigunRotating > 0)
            {
                if (soundMinigunShoot.isPlaying)
                {
                    soundMinigunShoot.Stop();
                }
				minigunCooldown -= Mathf.Clamp(Time.deltaTime * 1.5f, 0, minigunMaxCooldown);
				minigunRotating = Mathf.Clamp01(minigunRotating - Time.deltaTime);
            }
            if (owner.IsLocal)
            {
                // The heat bar shows heat as a fraction, e.g. 4 of 8 gives 0.5.
                UIObject.instance.minigunFill.fillAmount = minigunCooldown / minigunMaxCooldown;
            }
            // The angle advances with spin: at full spin it gains 1.2 per second, and times 300
            // that is 360 degrees per second.
            rotation += minigunRotating * Time.deltaTime * 1.2f;
            movingPart.transform.localRotation = Quaternion.Euler(0, 0, rotation * 300);
            if (minigunRotating > 0)
            {
                if (!soundMinigunCycle.isPlaying)
                {
                    soundMinigunCycle.Play();
                }
                // Pitch and volume scale linearly with spin; half spin gives the midpoint of each
                // range.
                soundMinigunCycle.pitch = minPitch + (maxPitch - minPitch) * minigunRotating;
                soundMinigunCycle.volume = minVolume + (maxVolume - minVolume) * minigunRotating;
            }
            else if (soundMinigunCycle.isPlaying)
            {
                soundMinigunCycle.Stop();
            }
        }
        else
        {
            // Rocket mode: the local owner casts an aim ray from the mount offset and projects the
            // hit point into screen space.
            if (owner.IsLocal)
            {
                Physics.Raycast(transform.position + position, transform.forward, out hit, 500, layerMask, QueryTriggerInteraction.Ignore);
                Vector3 sPos = CarCameras.instance.GetComponent<Camera>().WorldToScreenPoint(hit.point);
            }
        }


    }

    void Shot()
	{
		if (!soundMinigunShoot.isPlaying)
		{
			soundMinigunShoot.Play();
		}
		lastShot = Time.time;
		traceParticle.Emit(1);
		muzzleParticle.Emit(1);

		if (owner.IsLocal)
		{
			// Rays try the center first, then 0.3 units right, left, up and down. A damaging hit
			// sets isHit and stops the rest, so each shot damages at most one target. A ray that
			// strikes anything other than a barrel or a car leaves isHit false, so the next offset
			// is tried.
			isHit = false;
			if (Physics.Raycast(movingPart.transform.position, transform.forward, out hit, 500, layerMask, QueryTriggerInteraction.Ignore))
			{
				Hit();
			}
			if(!isHit && Physics.Raycast(movingPart.transform.position + transform.right * 0.3f, transform.forward, out hit, 500, layerMask, QueryTriggerInteraction.Ignore))
			{
				Hit();
			}
			if(!isHit && Physics.Raycast(movingPart.transform.position + transform.right * -0.3f, transform.forward, out hit, 500, layerMask, QueryTriggerInteraction.Ignore))
			{
				Hit();
			}
			if(!isHit && Physics.Raycast(movingPart.transform.position + transform.up * 0.3f, transform.forward, out hit, 500, layerMask, QueryTriggerInteraction.Ignore))
			{
				Hit();
			}
			if(!isHit && Physics.Raycast(movingPart.transform.position + transform.up * -0.3f, transform.forward, out hit, 500, layerMask, QueryTriggerInteraction.Ignore))
			{
				Hit();
			}
		}
	}

	void Hit()
	{
		// A barrel is destroyed on all clients through an RPC keyed by its damagerId. A car takes
		// damage at the hit point, converted into the car's local space.
		if (hit.collider.tag == "barrel")
		{
			isHit = true;
			CarnageView.instance.photonView.RPC("DestroyDamager", PhotonTargets.All, hit.collider.GetComponent<Damager>().damagerId);
		}
		else if (hit.collider.tag == "Car" && hit.collider.GetComponentInParent<LerpCar>())
		{
			isHit = true;
			hit.collider.GetComponentInParent<LerpCar>().MakeMinigunDamage(hit.collider.GetComponentInParent<LerpCar>().transform.InverseTransformPoint(hit.point));
		}
	}




	public void MinigunPress()
	{
		pressed = true;
	}

	public void MinigunAuto()
	{
		// Toggles auto fire; overheating or MinigunReturn also turns it off.
		autoFire = !autoFire;
	}

	public void MinigunUnpress()
	{
		pressed = false;
	}
}
