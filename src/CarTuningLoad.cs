/*
 * Loads a car's saved tuning choices from ObscuredPrefs, shows them on the model, and saves them
 * back when the player selects or buys a part. Start reads the selected indices and float settings
 * from the keys held in the obscured* string fields. It then refreshes the buying arrays of
 * ownership flags and calls every View method. The View methods only turn child objects on or off,
 * move the body, or set axle camber. Saving happens only in the Select and Buy methods, which
 * treat the selected* fields as the current choice.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class CarTuningLoad : MonoBehaviour
{

    public GameObject[] spoilers;
    public GameObject[] rims;
    public GameObject[] vozduh;
    public GameObject[] glushak;
    public GameObject body;

    /// <summary>
    /// Key names under which each selection is stored; Start reads the same key that the matching
    /// Select or Buy method writes.
    /// </summary>
    public string obscuredSpoilers;
    public string obscuredRims;
    public string obscuredVozduh;
    public string obscuredGlushak;
    public string obscuredClearance;
    public string obscuredCamberFront;
    public string obscuredCamberRear;

    /// <summary>
    /// Current choice per category; the View methods render it, and it is saved only when a Select
    /// or Buy method runs.
    /// </summary>
    public ObscuredInt selectedSpoiler;
    public ObscuredInt selectedRims;
    public ObscuredInt selectedVozduh;
    public ObscuredInt selectedGlushak;
    /// <summary>
    /// These are read as fractions, where 0 maps to the low end and 1 to the high end of the range
    /// each View method applies.
    /// </summary>
    public ObscuredFloat selectedClearance;
    public ObscuredFloat selectedCamberFront;
    public ObscuredFloat selectedCamberRear;

    /// <summary>
    /// Cached ownership flags, one per item, filled from the key at the same index in the matching
    /// sendToBuying*Prefs array.
    /// </summary>
    public bool[] buyingRims;
    public bool[] buyingSpoiler;
    public bool[] buyingVozduh;
    public bool[] buyingGlushak;

    public string[] sendToBuyingRimsPrefs;
    public string[] sendToBuyingSpoilersPrefs;
    public string[] sendToBuyingVozduhPrefs;
    public string[] sendToBuyingGlushakPrefs;

    public int clearanceCena = 3500;
    public int camberCena = 2000;

    public int[] rimsCena;
    public int[] spoilerCena;
    public int[] vozduhCena;
    public int[] glushakCena;

    /// <summary>
    /// Limits for the body's localPosition.y, which selectedClearance interpolates between.
    /// </summary>
    public float minClearance;
    public float maxClearance;

    // Start is called before the first frame update
    void Start()
    {
        selectedSpoiler = ObscuredPrefs.GetInt(obscuredSpoilers);
        selectedRims = ObscuredPrefs.GetInt(obscuredRims);
        selectedVozduh = ObscuredPrefs.GetInt(obscuredVozduh);
        selectedGlushak = ObscuredPrefs.GetInt(obscuredGlushak);
        // When nothing is saved, clearance falls back to 0.9 and both camber values fall back to
        // 0.5, which gives a camber angle of zero.
        selectedClearance = ObscuredPrefs.GetFloat(obscuredClearance, 0.9f);
        selectedCamberFront = ObscuredPrefs.GetFloat(obscuredCamberFront, 0.5f);
        selectedCamberRear = ObscuredPrefs.GetFloat(obscuredCamberRear, 0.5f);

       
        UpdateBuyingRims();

        UpdateBuyingSpoilers();
        UpdateBuyingVozduh();
        UpdateBuyingGlushak();

        ViewRims();
        ViewSpoilers();
        ViewVozduh();
        ViewGlushak();
        ViewClearance();
        ViewCamber();
    }

    //Rims view
    public void ViewRims()
    {
        // Requires rims to hold at least 28 objects, arranged as seven groups of four consecutive
        // entries; all are hidden first so only one group stays visible.
        for (int i = 0; i <= 27; i++)
        {
            rims[i].SetActive(false);
        }
        // Each case shows group n at indices 4n to 4n+3; for example, 2 shows 8 to 11. A value
        // outside 0 to 6 matches no case and leaves every rim hidden.
        switch (selectedRims)
        {
            case 0:
                for (int i = 0; i <= 3; i++)
                {
                    rims[i].SetActive(true);
                    Debug.Log("Postavil disk 0");
                }
                break;

            case 1:
                for (int i = 4; i <= 7; i++)
                {
                    rims[i].SetActive(true);
                    Debug.Log("Postavil disk 1");
                }
                break;

            case 2:
                for (int i = 8; i <= 11; i++)
                {
                    rims[i].SetActive(true);
                    Debug.Log("Postavil disk 2");
                }
                break;

            case 3:
                for (int i = 12; i <= 15; i++)
                {
                    rims[i].SetActive(true);
                    Debug.Log("Postavil disk 3");
                }
                break;

            case 4:
                for (int i = 16; i <= 19; i++)
                {
                    rims[i].SetActive(true);
                    Debug.Log("Postavil disk 4");
                }
                break;

            case 5:
                for (int i = 20; i <= 23; i++)
                {
                    rims[i].SetActive(true);
                    Debug.Log("Postavil disk 5");
                }
                break;

            case 6:
                for (int i = 24; i <= 27; i++)
                {
                    rims[i].SetActive(true);
                    Debug.Log("Postavil disk 6");
                }
                break;
        }
    }
    //Spoilers view
    public void ViewSpoilers()
    {
        for (int i = 0; i < spoilers.Length; i++)
        {
            spoilers[i].SetActive(false);
        }
        // The saved index must lie within 0 to Length-1, or this indexing throws; ViewVozduh and
        // ViewGlushak follow the same rule.
        spoilers[selectedSpoiler].SetActive(true);
        Debug.Log("Postavil spoiler");
    }
    //Vozduh view
    public void ViewVozduh()
    {
        for (int i = 0; i < vozduh.Length; i++)
        {
            vozduh[i].SetActive(false);
        }
        vozduh[selectedVozduh].SetActive(true);
        Debug.Log("Postavil vozduhozabornik");
    }
    //Glushak view
    public void ViewGlushak()
    {
        for (int i = 0; i < glushak.Length; i++)
        {
            glushak[i].SetActive(false);
        }
        glushak[selectedGlushak].SetActive(true);
        Debug.Log("Postavil glushak");
    }
    //Clearance view
    public void ViewClearance()
    {
        Vector3 clearance = body.transform.localPosition;
        Debug.Log(clearance);
        // Linear interpolation: with minClearance 0.1, maxClearance 0.5 and selectedClearance 0.9,
        // y = 0.4 * 0.9 + 0.1 = 0.46. The vector is copied, edited and reassigned, so x and z keep
        // their values.
        clearance.y = ((maxClearance - minClearance) * selectedClearance) + minClearance;
        body.transform.localPosition = clearance;
    }

    //Camber view

    public void ViewCamber()
    {
        // Maps the 0 to 1 setting onto -10 to 10: 0.5 gives 0, 1 gives 10, and 0.25 gives -5. This
        // needs an Axles component on the same object.
        GetComponent<Axles>().rearAxle.camber = (selectedCamberRear - 0.5f) * 20;
        GetComponent<Axles>().frontAxle.camber = (selectedCamberFront - 0.5f) * 20;
    }


    //Select item
    public void SelectRims()
    {
        // Select methods only save the current index; they do not check ownership or refresh the
        // view.
        ObscuredPrefs.SetInt(obscuredRims, selectedRims);
    }

    public void SelectSpoiler()
    {
        ObscuredPrefs.SetInt(obscuredSpoilers, selectedSpoiler);
    }

    public void SelectVozduh()
    {
        ObscuredPrefs.SetInt(obscuredVozduh, selectedVozduh);
    }

    public void SelectGlushak()
    {
        ObscuredPrefs.SetInt(obscuredGlushak, selectedGlushak);
    }

    public void BuyRims()
    {
        // Marks the selected item as owned under its per-item key, saves it as the selection, then
        // reloads the flags so buyingRims includes the new purchase.
        ObscuredPrefs.SetBool(sendToBuyingRimsPrefs[selectedRims], true);
        SelectRims();
        UpdateBuyingRims();
    }

    public void BuySpoiler()
    {
        ObscuredPrefs.SetBool(sendToBuyingSpoilersPrefs[selectedSpoiler], true);
        SelectSpoiler();
        UpdateBuyingSpoilers();
    }

    public void BuyVozduh()
    {
        ObscuredPrefs.SetBool(sendToBuyingVozduhPrefs[selectedVozduh], true);
        SelectVozduh();
        UpdateBuyingVozduh();
    }

    public void BuyGlushak()
    {
        ObscuredPrefs.SetBool(sendToBuyingGlushakPrefs[selectedGlushak], true);
        SelectGlushak();
        UpdateBuyingGlushak();
    }

    public void BuyClearance()
    {
        // Clearance and camber have no ownership flags, so buying them just saves the current
        // values.
        ObscuredPrefs.SetFloat(obscuredClearance, selectedClearance);
    }

    public void BuyCamber()
    {
        ObscuredPrefs.SetFloat(obscuredCamberFront, selectedCamberFront);
        ObscuredPrefs.SetFloat(obscuredCamberRear, selectedCamberRear);
    }

    public void UpdateBuyingRims()
    {
        // Reads a fixed seven entries, matching the seven rim groups in ViewRims, so buyingRims
        // and sendToBuyingRimsPrefs need at least seven elements.
        for (int i = 0; i < 7; i++)
        {
            buyingRims[i] = ObscuredPrefs.GetBool(sendToBuyingRimsPrefs[i]);
        }
    }

    public void UpdateBuyingSpoilers()
    {
        // Iterates by spoilers.Length, so buyingSpoiler and sendToBuyingSpoilersPrefs must be at
        // least that long; the Vozduh and Glushak methods below follow the same rule with their
        // own arrays.
        for (int i = 0; i < spoilers.Length; i++)
        {
            buyingSpoiler[i] = ObscuredPrefs.GetBool(sendToBuyingSpoilersPrefs[i]);
        }
    }

    public void UpdateBuyingVozduh()
    {
        for (int i = 0; i < vozduh.Length; i++)
        {
            buyingVozduh[i] = ObscuredPrefs.GetBool(sendToBuyingVozduhPrefs[i]);
        }
    }

    public void UpdateBuyingGlushak()
    {
        for (int i = 0; i < glushak.Length; i++)
        {
            buyingGlushak[i] = ObscuredPrefs.GetBool(sendToBuyingGlushakPrefs[i]);
        }
    }
}
