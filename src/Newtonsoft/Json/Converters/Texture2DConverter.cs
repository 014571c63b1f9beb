/*
 * A Json.NET converter that writes a Texture2D as an object with Data, Width and Height and
 * rebuilds a texture from that object. Data holds the JPG or PNG bytes chosen at construction, JPG
 * by default, written by Json.NET as a base64 string. Reading collects the three properties into a
 * Texture2DProxy in any order and decodes the bytes into a new texture.
 */
using System;
using System.Globalization;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Utilities;


namespace Newtonsoft.Json.Converters
{
	public class Texture2DConverter : JsonConverter
	{
		private TextureEncoding _encodeAs;


		public Texture2DConverter()
		{
			_encodeAs = TextureEncoding.JPG;
		}
		public Texture2DConverter(TextureEncoding encodeAs)
		{
			_encodeAs = encodeAs;
		}


		public override bool CanConvert(Type objectType)
		{
			if(objectType == typeof(Texture2D))
			{
				return true;
			}

			return false;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			Texture2D textureValue;
			if(value is Texture2D)
			{
				textureValue = (Texture2D)value;
			}
			else
			{
				throw new Exception("Expected Texture2D object value.");
			}
			
			writer.WriteStartObject ();
			
			writer.WritePropertyName("Data");
			if(_encodeAs == TextureEncoding.JPG)
			{
				writer.WriteValue(textureValue.EncodeToJPG());
			}
			else if(_encodeAs == TextureEncoding.PNG)
			{
				writer.WriteValue(textureValue.EncodeToPNG());
			}
			else
			{
				writer.WriteValue(string.Empty);
			}
			
			writer.WritePropertyName("Width");
			writer.WriteValue(textureValue.width);
			
			writer.WritePropertyName("Height");
			writer.WriteValue(textureValue.height);
			
			writer.WriteEndObject();
		}
		
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if(reader.TokenType == JsonToken.Null)
			{
				if(!ReflectionUtils.IsNullableType(objectType))
				{
					// A JSON null gives null when the target type accepts null, and throws
					// otherwise.
					throw new Exception(StringUtils.FormatWith("Cannot convert null value to {0}.", CultureInfo.InvariantCulture, objectType));
				}
				
				return null;
			}
			
			Texture2DProxy proxyTexture = new Texture2DProxy();
			
			
			// Reading stops at the object's end token, so properties may come in any order and
			// unknown ones are passed over.
			while (reader.Read() && reader.TokenType != JsonToken.EndObject)
			{
				if (reader.TokenType == JsonToken.PropertyName)
				{
					string propertyName = reader.Value.ToString();
					if(propertyName == "Data")
					{
						// ReadAsBytes moves to the value and decodes the base64 string into bytes.
						proxyTexture.Data = reader.ReadAsBytes();
					}

					else if(propertyName == "Height")
					{	
						if(reader.Read())
						{
							int height = 0;
							string heightValue = reader.Value.ToString();
							// A value that fails to parse leaves 0, which later sends the read to
							// the placeholder texture.
							int.TryParse(heightValue, out height);
							proxyTexture.Height = height;
						}
					}
					else if(propertyName == "Width")
					{
						if(reader.Read())
						{
							int width = 0;
							string widthValue = reader.Value.ToString();
							int.TryParse(widthValue, out width);
							proxyTexture.Width = width;
						}
					}
				}
			}
			
			// Actually construct the texture
			Texture2D deserializedTexture = null;
			
			// Check to see if it makes any sense
			if(proxyTexture.Width > 0 && proxyTexture.Height > 0 && proxyTexture.Data != null)
			{
				// The sizes only have to be positive, because LoadImage resizes the texture to the
				// decoded image.
				deserializedTexture = new Texture2D(proxyTexture.Width, proxyTexture.Height) { name = "Deserialized Texture" };
				deserializedTexture.LoadImage(proxyTexture.Data);
				deserializedTexture.Apply();
			}
			else
			{
				// Missing or bad input gives an 8x8 texture named "Broken Texture" instead of null
				// or an exception.
				deserializedTexture = new Texture2D(8, 8) { name = "Broken Texture" };
			}
			
			return deserializedTexture;
		}
	}
}
