/*
 * Applies a car's chosen skin, licence plates and ride height from values stored with
 * ObscuredPrefs. Start reads the stored skin index and, in order, runs SetSkin, SetPlates and
 * ViewClearance; each later step indexes skins with the same selectedSkin. SetSkin either spawns
 * Resources prefabs under anchor objects or activates existing objects, and RemoveSkin undoes
 * whichever mode spawnObjects selects. Clearance is kept as a 0 to 1 fraction between a skin's
 * minClearance and maxClearance and turned into the body's local height.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class CarSkin : MonoBehaviour
{
    public GameObject body;
    public float[] carInfo;
    public Skin[] skins;
    /// <summary>
    /// Per-skin keys are built as this prefix, then the skin index, then "plate", "region" or
    /// "clearance".
    /// </summary>
    public string obscuredSkinPrefix;
    /// <summary>
    /// Appended to "selectedSkin" to form the key of the stored skin index.
    /// </summary>
    public string obscuredSelectedSkin;

    [HideInInspector] public int selectedSkin;
    /// <summary>
    /// Fraction of the skin's clearance range: 0 at minClearance, 1 at maxClearance.
    /// </summary>
    [HideInInspector] public float selectedClearance;
    public bool spawnObjects;

    [System.Serializable]
    public class Skin
    {
        public GameObject[] objectsToEnable;
        /// <summary>
        /// In spawn mode, entry i is loaded from Resources and parented under objectsToEnable[i],
        /// so objectsToEnable needs at least as many entries.
        /// </summary>
        public string[] objectSpawnName; //objectsToEnable or GameObject spawn
        /// <summary>
        /// A missing or empty entry i leaves that object's material unchanged.
        /// </summary>
        public string[] objectMaterialName; //number the same as objects
        public Plates plates;
        public float minClearance;
        public float maxClearance;
        public float clearance;
    }

    /// <summary>
    /// Holds spawned instances so RemoveSkin can destroy them.
    /// </summary>
    [HideInInspector] public List<GameObject> tempGO = new List<GameObject>();



    void Start()
    {
        // Only the scene-owned or locally owned copy applies the stored choices here.
        if (gameObject.GetComponent<PhotonView>().isSceneView || gameObject.GetComponent<PhotonView>().isMine)
        {
            if (SceneManager.GetActiveScene().buildIndex != 1) // garage
            {
                selectedSkin = ObscuredPrefs.GetInt("selectedSkin" + obscuredSelectedSkin);
                SetSkin();
                SetPlates();
                ViewClearance();
            }
        }
    }


    public void SetSkin()
    {
        // A stored index past the end of skins falls back to skin 0.
        if (selectedSkin >= skins.Length)//for a new cars
        {
            selectedSkin = 0; //0 is default skin
        }

        if (spawnObjects)
        {
            for (int i = 0; i < skins[selectedSkin].objectSpawnName.Length; i++)
            {
                GameObject go = Instantiate(Resources.Load<GameObject>(skins[selectedSkin].objectSpawnName[i]),
                    skins[selectedSkin].objectsToEnable[i].transform.position, Quaternion.identity,
                        skins[selectedSkin].objectsToEnable[i].transform);
                // Resetting local transform places the prefab exactly on its anchor regardless of
                // the world position passed above.
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.identity;
                tempGO.Add(go);

                if (skins[selectedSkin].objectMaterialName.Length > i &&
                !string.IsNullOrEmpty(skins[selectedSkin].objectMaterialName[i]))
                {
                    go.GetComponent<Renderer>().sharedMaterial =
                        Resources.Load(skins[selectedSkin].objectMaterialName[i]) as Material;
                }
            }
        }
        else
        {
            for (int i = 0; i < skins[selectedSkin].objectsToEnable.Length; i++)
            {
                skins[selectedSkin].objectsToEnable[i].SetActive(true);
                if (skins[selectedSkin].objectMaterialName.Length > i &&
                !string.IsNullOrEmpty(skins[selectedSkin].objectMaterialName[i]))
                {
                    skins[selectedSkin].objectsToEnable[i].GetComponent<Renderer>().sharedMaterial =
                        Resources.Load(skins[selectedSkin].objectMaterialName[i]) as Material;
                }
            }
        }
    }

    public void SetPlates()
    {
        if (skins[selectedSkin].plates != null)
        {
            skins[selectedSkin].plates.ShowPlates(
                ObscuredPrefs.GetString(obscuredSkinPrefix + selectedSkin + "plate", string.Empty),
                ObscuredPrefs.GetString(obscuredSkinPrefix + selectedSkin + "region", string.Empty)
                );
        }
    }


    /// <summary>
    /// Shows the given plate and region instead of the stored ones.
    /// </summary>
    public void SetPlates(string otherplate, string otherregion)
    {
        if (skins[selectedSkin].plates != null)
        {
            skins[selectedSkin].plates.ShowPlates(otherplate, otherregion);
        }
    }

    /// <summary>
    /// Undoes the current selectedSkin, so call it before selectedSkin changes; otherwise another
    /// skin's objects are hidden.
    /// </summary>
    public void RemoveSkin()
    {
        if (spawnObjects)
        {
            foreach (GameObject go in tempGO)
            {
                Destroy(go);
            }
        }
        else
        {
            for (int i = 0; i < skins[selectedSkin].objectsToEnable.Length; i++)
            {
                skins[selectedSkin].objectsToEnable[i].SetActive(false);
            }
        }

        if (skins[selectedSkin].plates != null)
        {
            skins[selectedSkin].plates.HidePlates();
        }
    }



    public void ViewClearance()
    {
        // A stored value is read as a fraction of the range; without one the skin's own clearance
        // is used.
        if (ObscuredPrefs.HasKey(obscuredSkinPrefix + selectedSkin + "clearance"))
        {
            ViewClearance(ObscuredPrefs.GetFloat(obscuredSkinPrefix + selectedSkin + "clearance"));
        }
        else
        {
            ViewDefaultClearance();
        }

    }

    public void ViewDefaultClearance()
    {
        // With min 0.1, max 0.3 and clearance 0.2, selectedClearance becomes (0.2-0.1)/(0.3-0.1) =
        // 0.5.
        selectedClearance = (skins[selectedSkin].clearance - skins[selectedSkin].minClearance) /
            (skins[selectedSkin].maxClearance - skins[selectedSkin].minClearance);

        Vector3 pos = body.transform.localPosition;
        pos.y = skins[selectedSkin].clearance;
        body.transform.localPosition = pos;
    }

    public void ViewClearance(float cl)
    {
        selectedClearance = cl;

        Vector3 pos = body.transform.localPosition;
        // The inverse of the default mapping: cl 0.5 with min 0.1 and max 0.3 gives (0.2*0.5)+0.1
        // = 0.2.
        pos.y = ((skins[selectedSkin].maxClearance - skins[selectedSkin].minClearance) * cl) + skins[selectedSkin].minClearance;
        body.transform.localPosition = pos;
    }



}
