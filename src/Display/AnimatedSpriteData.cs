using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

using SFML.Graphics;
using SFML.System;

namespace TALBETRA.Display
{
	/// <summary>
	/// The data of one sprite XML file (format: docs/sprite-xml.md), shared by every AnimatedSprite
	/// made from it. Graphics.GetAnimatedSpriteData caches one per file.
	/// </summary>
	class AnimatedSpriteData
	{
		/// <summary>
		/// Symbol name as written in the XML, case kept (e.g. "level_Church_Sky").
		/// </summary>
		public string Name = "";

		/// <summary>
		/// Full texture path as cached by Graphics (FOLDER included), or null when the sprite has
		/// no image of its own.
		/// </summary>
		public string TextureFileName = null;

		/// <summary>
		/// The whole texture when it fits in one; null when it was split (see Textures).
		/// </summary>
		public Texture Texture = null;

		/// <summary>
		/// The texture grid from Graphics.GetTextures: [0][0] for a single texture, one per frame in
		/// row 0 when split by frame, or tiles.
		/// </summary>
		public List<List<Texture>> Textures = null;

		public float TextureScale = 1;

		/// <summary>
		/// One entry per frame: an AnimatedSpriteFrame (image frame), an AnimatedSpriteDataReference
		/// (nested animation) or null (empty frame).
		/// </summary>
		public List<dynamic> Frames = new List<dynamic>();

		public AnimatedSpriteData(string name)
		{
			XmlDocument xml = new XmlDocument();

			using (Stream stream = Assets.LoadFromDataStream ? (Stream)Assets.AssetStream(name, 0) : File.OpenRead(name))
				xml.Load(stream);

			XmlElement root = xml.DocumentElement;

			Name = root.GetAttribute("name");

			foreach (XmlNode child in root.ChildNodes)
			{
				XmlElement element = child as XmlElement;
				if (element == null) continue;

				switch (element.Name)
				{
					case "frame":
						Frames.Add(ReadFrame(element));
						break;
					case "nested":
						Frames.Add(new AnimatedSpriteDataReference(Graphics.GetAnimatedSpriteData(element.GetAttribute("sprite")), new Vector2f(ReadFloat(element, "originX", 0), ReadFloat(element, "originY", 0))));
						break;
					case "empty":
						Frames.Add(null);
						break;
				}
			}

			// The frames are read first, as a texture too big for the graphics card is split by
			// their rects.
			if (root.HasAttribute("texture"))
			{
				TextureFileName = Graphics.FOLDER + root.GetAttribute("texture");
				Textures = Graphics.GetTextures(TextureFileName, false, this, out TextureScale);

				// A single texture holding every frame rect is the whole image.
				if (Textures.Count == 1 && Textures[0].Count == 1 && Textures[0][0] != null && FitsFrames(Textures[0][0].Size))
					Texture = Textures[0][0];
			}
		}

		public AnimatedSpriteFrame GetFrame(int i)
		{
			return Frames[i] as AnimatedSpriteFrame;
		}

		private bool FitsFrames(Vector2u size)
		{
			foreach (var frame in Frames)
			{
				if (frame is AnimatedSpriteFrame f && (f.X + f.Width > size.X || f.Y + f.Height > size.Y)) return false;
			}

			return true;
		}

		private static AnimatedSpriteFrame ReadFrame(XmlElement element)
		{
			AnimatedSpriteFrame frame = new AnimatedSpriteFrame();

			frame.X = (int)ReadFloat(element, "x", 0);
			frame.Y = (int)ReadFloat(element, "y", 0);
			frame.Width = (int)ReadFloat(element, "width", 0);
			frame.Height = (int)ReadFloat(element, "height", 0);
			frame.Origin = new Vector2f(ReadFloat(element, "originX", 0), ReadFloat(element, "originY", 0));

			foreach (XmlNode child in element.ChildNodes)
			{
				XmlElement nodeElement = child as XmlElement;
				if (nodeElement == null || (nodeElement.Name != "node" && nodeElement.Name != "point")) continue;

				AnimatedSpriteFrameNode node = new AnimatedSpriteFrameNode();

				node.Name = nodeElement.GetAttribute("name");
				node.IsPoint = nodeElement.Name == "point";
				node.X = ReadFloat(nodeElement, "x", 0);
				node.Y = ReadFloat(nodeElement, "y", 0);

				if (!node.IsPoint)
				{
					node.Data = Graphics.GetAnimatedSpriteData(nodeElement.GetAttribute("sprite"));
					node.A = ReadFloat(nodeElement, "a", 1);
					node.B = ReadFloat(nodeElement, "b", 0);
					node.C = ReadFloat(nodeElement, "c", 0);
					node.D = ReadFloat(nodeElement, "d", 1);
					node.Depth = (int)ReadFloat(nodeElement, "depth", 0);
					if (nodeElement.HasAttribute("tint"))
					{
						// RRGGBBAA in hex
						uint tint = uint.Parse(nodeElement.GetAttribute("tint"), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
						node.TintColour = new Color((byte)(tint >> 24), (byte)(tint >> 16), (byte)(tint >> 8), (byte)tint);
					}
					node.TintMultiplier = ReadFloat(nodeElement, "tintMultiplier", 0);
					node.Alpha = ReadFloat(nodeElement, "alpha", -1);
				}

				frame.Nodes.Add(node);
			}

			return frame;
		}

		private static float ReadFloat(XmlElement element, string attribute, float defaultValue)
		{
			return element.HasAttribute(attribute) ? float.Parse(element.GetAttribute(attribute), CultureInfo.InvariantCulture) : defaultValue;
		}
	}
}
