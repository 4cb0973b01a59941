// Stand-in for NGUI: the text alignment values labels take.
public static class NGUIText
{
    public enum Alignment
    {
        Automatic,
        Left,
        Right,
    }
}
