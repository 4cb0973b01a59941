// Stand-in for NGUI: puts Localization.Get(key) into the UILabel beside it, at Start and whenever key is set.
using UnityEngine;

public class UILocalize : MonoBehaviour
{
    string mKey;

    public string key
    {
        get { return mKey; }
        set
        {
            mKey = value;
            Apply();
        }
    }

    void Start()
    {
        Apply();
    }

    void Apply()
    {
        if (string.IsNullOrEmpty(mKey)) return;
        UILabel label = GetComponent<UILabel>();
        if (label != null) label.text = Localization.Get(mKey);
    }
}
