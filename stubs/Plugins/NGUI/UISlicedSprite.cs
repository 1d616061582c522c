// Stand-in for NGUI 2's UISlicedSprite (NGUI not available here): a sprite; nothing is drawn.
public class UISlicedSprite : UISprite
{
}
