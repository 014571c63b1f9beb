/// <summary>
/// Image format a texture is encoded to when saved.
/// </summary>
public enum TextureEncoding
{
	JPG,
	PNG
}
