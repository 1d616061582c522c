// Stand-in for NGUI 2's UITexture (NGUI not available here): a widget showing a texture; nothing
// is drawn.
public class UITexture : UIWidget
{
}
