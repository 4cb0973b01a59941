// Stand-in for NGUI: a text input; keeps its value and settings, and runs onChange/onSubmit with `current` set.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public enum Validation
    {
        None,
        Plates,
    }

    public enum KeyboardType
    {
        Default,
    }

    public static UIInput current;

    public Validation validation = Validation.None;
    public KeyboardType keyboardType = KeyboardType.Default;

    public List<EventDelegate> onChange = new List<EventDelegate>(); // stand-in only
    public List<EventDelegate> onSubmit = new List<EventDelegate>(); // stand-in only

    string mValue = "";

    public string value
    {
        get { return mValue; }
        set
        {
            if (value == null) value = "";
            if (mValue == value) return;
            mValue = value;
            Run(onChange);
        }
    }

    public string text
    {
        get { return value; }
        set { this.value = value; }
    }

    /// <summary>
    /// Runs onSubmit even on an inactive input and saves nothing, whereas NGUI's Submit acts only
    /// while the input is active and may save the value.
    /// </summary>
    public void Submit() // stand-in only
    {
        Run(onSubmit);
    }

    void Run(List<EventDelegate> list)
    {
        UIInput previous = current;
        current = this;
        try { EventDelegate.Execute(list); }
        finally { current = previous; }
    }

    internal static void ResetStandIn()
    {
        current = null;
    }
}
