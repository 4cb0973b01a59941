/*
 * Fades the music in or out depending on the car's speed. Above speed 10, or with no CarSpawner
 * found, the music fades in; otherwise it fades out. Start picks a random first track and disables
 * the component when the "sound" preference is off. timeOut is a countdown that StartPlay,
 * StopPlay and Update all share. Update turns it into a volume ramp over setTimeOut seconds and
 * moves to the next track, wrapping around, when a clip ends while playing.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class MusicRandom : MonoBehaviour
{
    public AudioClip[] tracks;
    AudioSource music;
    CarSpawner carSpawner;
    int now;

    public bool playing;
    bool pause;
    public float timeOut;
    float setTimeOut = 7;
    float maxVolume = 0.55f;


    // Use this for initialization
    void Start()
    {
        carSpawner = GameObject.Find("CarManager").GetComponent<CarSpawner>();

        bool sound = ObscuredPrefs.GetBool("sound", true);
        if (!sound)
        {
            enabled = false;
        }

        music = GetComponent<AudioSource>();
        now = Random.Range(0, tracks.Length);
        music.clip = tracks[now];
    }
	
	// Update is called once per frame
	void Update ()
    {
        CheckSpeed();

        if(!music.isPlaying && playing)
        {
            now++;
            if(now >= tracks.Length)
            {
                now = 0;
            }

            music.clip = tracks[now];
            music.Play();
        }

        if(timeOut>0)
        {
            if (playing)
            {
                // Fade-in: with setTimeOut 7 and maxVolume 0.55, timeOut 7 gives volume 0, 3.5
                // gives 0.275, and near 0 the volume approaches 0.55.
                music.volume = (1f-timeOut / setTimeOut) * maxVolume;
            }
            else
            {
                // The clamp matters because StopPlay can set timeOut to 17. That would give about
                // 1.34, so it is held at 0.55 for the first 10 seconds before the 7-second fade
                // down.
                music.volume = Mathf.Clamp(timeOut * maxVolume / setTimeOut, 0, maxVolume);
            }
            timeOut -= Time.deltaTime;
        }
	}

    void CheckSpeed()
    {
        if (carSpawner)
        {
            if ((int)carSpawner.speed > 10)
            {
                StartPlay();
            }
            else
            {
                StopPlay();
            }
        }
        else
        {
            StartPlay();
        }
    }

    void StartPlay()
    {
        if (playing)
        {
            return;
        }

        playing = true;
        // timeOut above setTimeOut happens only during that 10-second hold. Restarting then skips
        // the fade and leaves the volume where it is.
        if (timeOut > setTimeOut)
        {
            timeOut = 0;
            return;
        }
        if (timeOut <= setTimeOut && timeOut > 0)
        {
            // Reversing mid-fade keeps the volume continuous. With 2 s of fade-out left the volume
            // is 2/7 of the maximum, and the new fade-in value of 5 gives (1 - 5/7), the same 2/7.
            timeOut = setTimeOut - timeOut;
        }
        else
        {
            timeOut = setTimeOut;
        }

        if (!music.isPlaying)
        {
            music.Play();
        }
    }
    void StopPlay()
    {
        if (!playing)
        {
            return;
        }

        playing = false;

        // Mirrors StartPlay: an unfinished fade-in is turned into an equal-volume fade-out. A
        // completed one gets a 10-second hold plus the full fade.
        if (timeOut > 0)
        {
            timeOut = setTimeOut - timeOut;
        }
        else
        {
            timeOut = 10 + setTimeOut;
        }
    }
}
