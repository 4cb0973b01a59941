/*
 * Pauses the game by setting timeScale to 0 and swapping the pause menu in for the driving
 * controls and waypoint; resuming reverses both. Leaving for the garage or reloading the scene
 * also resets timeScale to 1 and fades to black first, calling the actual load when the fade
 * completes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PauseController : MonoBehaviour
{
    public GameObject menu, controller, waypoint;
    
    public void PauseSetActive ()
    {
        Time.timeScale = 0;
        menu.SetActive(true);
        controller.SetActive(false);
        waypoint.SetActive(false);
    }
    public void PauseSetDeActive ()
    {
        Time.timeScale = 1;
        menu.SetActive(false);
        controller.SetActive(true);
        waypoint.SetActive(true);
    }

    public void LoadGarageLevel()
    {
        EasyFader.FadeIn(Color.black, 1f, LoadGarage);
        Time.timeScale = 1;
    }
    void LoadGarage()
    {
        SceneManager.LoadScene("Garage");
        // The interstitial ad is requested right after the garage scene load is started.
        AppodealAds.Unity.Api.Appodeal.show(AppodealAds.Unity.Api.Appodeal.INTERSTITIAL);
    }
    public void ReloadThisLevel()
    {
        Time.timeScale = 1;
        EasyFader.FadeIn(Color.black, 1f, ReloadThis);
    }
    void ReloadThis()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
}
