/*
 * Writes a plate number and region text onto the front and rear plate objects, and shows or hides
 * those plates. Each side is handled only when its objects are assigned, so a vehicle with one
 * plate or none still works.
 */
using UnityEngine;

public class Plates : MonoBehaviour
{
    public GameObject plateF, plateFReg;
    public GameObject plateR, plateRReg;

    public void ShowPlates(string number, string region)
    {
        // Both objects must be set here, because the number object is activated and both of them
        // get TextMesh text.
        if (plateF != null && plateFReg != null)
        {
            plateF.SetActive(true);
            plateF.GetComponent<TextMesh>().text = number;
            plateFReg.GetComponent<TextMesh>().text = region;
        }

        if (plateR != null && plateRReg != null)
        {
            plateR.SetActive(true);
            plateR.GetComponent<TextMesh>().text = number;
            plateRReg.GetComponent<TextMesh>().text = region;
        }
    }

    /// <summary>
    /// Only the number objects are deactivated; the region objects are left as they are.
    /// </summary>
    public void HidePlates()
    {
        if (plateF != null)
        {
            plateF.SetActive(false);
        }
        if (plateR != null)
        {
           plateR.SetActive(false);
        }
    }
}
