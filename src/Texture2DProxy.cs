/*
 * Holds the bytes and sizes that Texture2DConverter reads before it builds the texture.
 */
using UnityEngine;


public struct Texture2DProxy
{
	public byte[] Data { get; set; }
	public int Width { get; set; }
	public int Height { get; set; }
}
