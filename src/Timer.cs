/*
 * Counts down a timer each frame, shows it as m:ss on a label, and deactivates the Menu object
 * once it reaches zero. Start adds pointTime to the starting value, so the defaults give 35
 * seconds.
 */
using UnityEngine;

public class Timer : MonoBehaviour
{
    public GameObject point;
    public UILabel myLabel;
    public GameObject Menu;
    public float myTimer = 20;
    public float pointTime = 15;

    void Update()
    {
        if (myTimer > 0)
        {
            myTimer -= Time.deltaTime;
            int minutes = Mathf.FloorToInt(myTimer / 60);
            // For example, 75.4 seconds left gives minutes 1 and seconds 15, shown as 1:15.
            int seconds = Mathf.FloorToInt(myTimer - minutes * 60);
            string textTime = string.Format("{0:0}:{1:00}", minutes, seconds);
            myLabel.text = textTime;
        }
        if (myTimer <= 0)
        {
            Menu.SetActive(false);
        }
    }

    private void Start()
    {
        myTimer += pointTime;
        Debug.Log("+ 15 sec");
    }
}
