// Stand-in for NGUI: an atlas sprite widget; keeps the sprite's name.
public class UISprite : UIBasicSprite
{
    public string spriteName;
}
