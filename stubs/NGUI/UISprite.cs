// Stand-in for UISprite (NGUI): a widget showing an atlas sprite by name, optionally flipped.
public class UISprite : UIWidget
{
	public enum Flip { Nothing, Horizontally }

	public string spriteName = "";
	public Flip flip = Flip.Nothing;
}
