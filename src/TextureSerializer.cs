using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Collections;


/// <summary>
/// Either saves a RawImage's texture to the next numbered file in the gallery folder, or loads an
/// image file into a RawImage. Callers poll IsProcessing and SerializedCorrectly for the result.
/// </summary>
public class TextureSerializer : ActionEvent
{
	public enum Mode
	{
		Serialize,
		Deserialize
	}
	
	#region Public Properties

	public Mode SerializerMode = Mode.Serialize;
	public RawImage TextureToSerialize;
	public string TargetTextureProperty;
	public TextureEncoding EncodeAs;
	public RawImage TextureToDisplay;

	#endregion

	#region Private Properties
    
	private bool _isProcessing = false;
	private bool _serializedCorrectly = false;
	private string _serializedString = string.Empty;
	public string _deserializeString = string.Empty;
    
	#endregion

	#region Public Methods

	public bool IsProcessing() { return _isProcessing; }
	public bool SerializedCorrectly() { return _serializedCorrectly; }
	
	public void SetStringToDeserialize(string deserializeString) { _deserializeString = deserializeString; }
	public string GetSerializedString() { return _serializedString; }

	#endregion

	#region Message Listeners

	private void Awake()
	{
		_isProcessing = false;
		_serializedCorrectly = false;
		_serializedString = string.Empty;
	}

	public override void TriggerAction() 
	{
		// A deserialize still in flight is not restarted. Serialize finishes within this call.
		if(_isProcessing)
		{
			return;
		}
		
		_isProcessing = false;
		_serializedCorrectly = false;
		_serializedString = string.Empty;

		if(SerializerMode == Mode.Deserialize)
		{
			StartCoroutine(DeserializeTexture());
		}
		else if(SerializerMode == Mode.Serialize)
		{
			SerializeTexture();
		}

	}

	/// <summary>
	/// In Deserialize mode the displayed texture is treated as owned by this component and is
	/// destroyed along with it.
	/// </summary>
	private void OnDestroy()
	{
		if(SerializerMode == Mode.Deserialize && TextureToDisplay && TextureToDisplay.mainTexture != null)
		{
			Destroy(TextureToDisplay.mainTexture);
		}
	}

	#endregion

	#region Private Helpers

	private void SerializeTexture()
	{
		_isProcessing = true;

		// Check to see if we have a texture asset for serialization
		if(!TextureToSerialize)
		{
			SetErrorState();
			return;
		}

		Texture2D targetTexture = null;
		
		// Then check to see if the shader has a texture for serialization.
		if(TextureToSerialize.material != null && !string.IsNullOrEmpty(TargetTextureProperty))
		{
			targetTexture = TextureToSerialize.material.GetTexture(TargetTextureProperty) as Texture2D;
		}

		// Otherwise, attempt to get the main texture.
		if(targetTexture == null)
		{
			targetTexture = TextureToSerialize.mainTexture as Texture2D;
		}

		// Is there anything to serialize?
		if(!targetTexture)
		{
			SetErrorState();
			return;
		}

		// GetSerializedString returns this file path, not the encoded data.
		_serializedString = CreateFilename();
		// File.WriteAllBytes does not create directories, so the gallery folder must already
		// exist; a failed write or encoding is reported as an error.
		try
		{
			File.WriteAllBytes(_serializedString, GetTextureBytes(targetTexture));
		}
		catch(Exception)
		{
			SetErrorState();
			return;
		}
		SetDoneState();
	}

	private IEnumerator DeserializeTexture()
	{
		_isProcessing = true;

		// Check to see if we have a texture asset for deserialization
		if(!TextureToDisplay)
		{
			SetErrorState();
			yield break;
		}

		string filePath = _deserializeString;
		if(string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
		{
			SetErrorState();
			yield break;
		}

		WWW imageRequest = new WWW("file://" + filePath);
		yield return imageRequest;

		// Each read of imageRequest.texture makes a new texture, so it is read once.
		Texture2D loadedTexture = null;
		if(string.IsNullOrEmpty(imageRequest.error) && (loadedTexture = imageRequest.texture) != null)
		{
			TextureToDisplay.texture = loadedTexture;
		}
		else
		{
			SetErrorState();
			yield break;
		}
		
		SetDoneState();
	}

	private string CreateFilename()
	{
		// Backslash separators make this a Windows-style path.
		string directoryPath = Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures) + "\\Gallanix\\Gallery\\";

		// "_{0}" is the index placeholder that GetNextFilename fills in, for example "_3.jpg".
		string filename = directoryPath + "_{0}";

		if(EncodeAs == TextureEncoding.JPG)
		{
			filename += ".jpg";
		}
		else if(EncodeAs == TextureEncoding.PNG)
		{
			filename += ".png";
		}
		
		// You may have to double backslash ("\\") depending on your system

		return GetNextFilename(filename);
	}

	private byte[] GetTextureBytes(Texture2D texture)
	{
		if(EncodeAs == TextureEncoding.JPG)
		{
			return texture.EncodeToJPG();
		}
		else if(EncodeAs == TextureEncoding.PNG)
		{
			return texture.EncodeToPNG();
		}
		
		return null;
	}
	
	private void SetErrorState()
	{
		_isProcessing = false;
		_serializedCorrectly = false;
	}
	
	private void SetDoneState()
	{
		_isProcessing = false;
		_serializedCorrectly = true;
	}

	/// <summary>
	/// Returns the next file name based on a pattern string.
	/// Example: if "image_2.png" exists but "image_3.png" does not,
	/// GetNextFilename("image_{0}.png") will return the
	/// filename with the next available index (3 in this case).
	/// </summary>
	private string GetNextFilename(string pattern)
	{
		// Formatting with 1 must change the string; if it does not, the pattern has no {0}.
		string tmp = string.Format(pattern, 1);
		if (tmp == pattern)
		{
			throw new ArgumentException("The pattern must include an index place-holder", "pattern");
		}
		
		if (!File.Exists(tmp))
		{
			return tmp; // short-circuit if no matches
		}

		// Doubling, then bisecting. If _1 to _5 exist, max goes 2, 4, 8, then 6 is found free, 5
		// is taken, and the result is _6. This assumes indexes run from 1 without gaps; with gaps
		// it returns some free index, not necessarily the one after the highest.
		int min = 1,
		max = 2; // min is inclusive, max is exclusive/untested

		while (File.Exists(string.Format(pattern, max)))
		{
			min = max;
			max *= 2;
		}
		
		while (max != min + 1)
		{
			int pivot = (max + min) / 2;
			if (File.Exists(string.Format(pattern, pivot)))
			{
				min = pivot;
			}
			else
			{
				max = pivot;
			}
		}
		
		// max is always the lowest index tested and found free.
		return string.Format(pattern, max);
	}
	
	#endregion
}
