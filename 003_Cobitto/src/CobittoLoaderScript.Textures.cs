using System.Collections.Generic;
using Cyvanix.Cobitto;
using UnityEngine;
using Material = Cyvanix.Cobitto.Material;

public partial class CobittoLoaderScript
{
	/// <summary>
	/// The texture of the material's colour image (Material.TextureImage, which the reader resolves
	/// from Material.Texture), made once per image and kept in textures; null when the material
	/// has no image.
	/// </summary>
	private static Texture GetTextureFromMaterial(Material material, Dictionary<Image, Texture> textures, RenderingContext context)
	{
		var image = material.TextureImage;
		if(image == null)
		{
			return null;
		}
		Texture texture;
		if(!textures.TryGetValue(image, out texture))
		{
			texture = image.ToTexture2D();
			textures.Add(image, texture);
		}
		return texture;
	}
}
