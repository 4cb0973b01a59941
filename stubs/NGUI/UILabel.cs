// Stand-in for NGUI: a text widget; keeps its text, font size and alignment.

public class UILabel : UIWidget
{
    string mText = "";

    public int fontSize = 16;
    public NGUIText.Alignment alignment = NGUIText.Alignment.Automatic;

    public string text
    {
        get { return mText; }
        set { mText = value ?? ""; }
    }
}
