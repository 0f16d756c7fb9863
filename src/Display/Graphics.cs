/*
 * Caches SFML textures and animated sprite data in static dictionaries keyed by path, so repeated
 * requests for one file share one loaded object. GetTexture returns a single texture. GetTextures
 * may instead split a large image into a grid of chunks no bigger than the device limit, or into
 * one texture per animated frame rectangle. Images come from plain files or from Assets streams,
 * and decoded bitmaps reach OpenGL through GetSFMLTexture. The remove and clear methods drop cache
 * entries and can dispose their textures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;

using SFML.Graphics;
using SFML.System;

using Sprite = SFML.Graphics.Sprite;
using Tao.OpenGl;

namespace TALBETRA.Display
{
	class Graphics
	{
		/*--------------------------------------------------------------------------------------------*/
		// Params
		/*--------------------------------------------------------------------------------------------*/
		public static string FOLDER = "";
		/// <summary>
		/// The outer list holds rows and the inner list holds columns. A plain texture is stored as
		/// a 1x1 grid, and a per-frame split uses one row with null for frames that have no image.
		/// </summary>
		private static Dictionary<string, List<List<Texture>>> Textures = new Dictionary<string, List<List<Texture>>>(); //path | all textures with the path
		/// <summary>
		/// Only GetTextures writes this, so entries made by GetTexture have no scale.
		/// </summary>
		private static Dictionary<string, float> TextureScales = new Dictionary<string, float>(); //path | scale its graphic pack reported
		private static Dictionary<string, AnimatedSpriteData> AnimatedSpriteDatas = new Dictionary<string, AnimatedSpriteData>(); //xml file name | sprite data

		public static bool Mipmapping = false;

		/// <summary>
		/// Only read by GetTextures when Assets.LoadFromDataStream is set. In that mode SFML cuts
		/// each region from the kept asset stream instead of from a decoded Bitmap.
		/// </summary>
		public static bool OriginalTextureLoading = false; //Loads directly from file, saving memory, but will be using the max texture size from the device

		/// <summary>
		/// GetTextures raises any value below 1024 to 1024 before using it as the chunk side
		/// length.
		/// </summary>
		public static int TextureMaxSize = 4096;
		
		/*--------------------------------------------------------------------------------------------*/
		// Methods
		/*--------------------------------------------------------------------------------------------*/
		public static void Init()
		{
			// Caps the limit at 4096 even on larger devices: a reported 16384 gives 4096, and 2048
			// stays 2048.
			TextureMaxSize = (int)Math.Min(Texture.MaximumSize, 4096);
		}

		public static Sprite GetSprite(String fileName)
		{
			// The Smooth flag is set on the shared cached texture, so it affects every sprite that
			// uses this file.
			Sprite returnSprite = new Sprite(Graphics.GetTexture(fileName, true));
			returnSprite.Texture.Smooth = true;
			return returnSprite;
		}

		/**
		 * Get an SFML texture for the given filename.
		 * If a texture with that filename has already been loaded it will return that.
		 */
		public static Texture GetTexture(string fileName, bool folderPrefix = true)
		{
			lock (Textures)
			{
				// The prefix is added before lookup, so cache keys include FOLDER. The same name
				// passed with folderPrefix false gets its own entry.
				if (folderPrefix == true) fileName = FOLDER + fileName;
				if (Textures.ContainsKey(fileName) == true)
				{
					// If GetTextures created this entry with a split, only the top-left chunk or
					// first frame comes back, and that may be null.
					return Textures[fileName][0][0];
				}
				else
				{
					// If the constructor throws, the exception leaves the lock and no entry is
					// added.
					Texture texture = Assets.LoadFromDataStream ? new Texture(Assets.AssetStream(fileName, 0)) : new Texture(fileName);
					Textures.Add(fileName, new List<List<Texture>>{new List<Texture>{ texture }});
					return texture;
				}
			}
		}

		/// <summary>
		/// On a hit, the cached grid is returned whatever animatedSpriteData is passed. That
		/// argument only matters on the first load of an oversized stream image.
		/// </summary>
		public static List<List<Texture>> GetTextures(string fileName, bool folderPrefix, AnimatedSpriteData animatedSpriteData, out float texureScale)
		{
			List<List<Texture>> returnTextures = new List<List<Texture>>();
			texureScale = 1;

			lock (Textures)
			{
				if (folderPrefix == true) fileName = FOLDER + fileName;

				if (Textures.ContainsKey(fileName) == true)
				{
					// The cached list is shared, not copied. A hit gives the scale of its load.
					if (TextureScales.ContainsKey(fileName)) texureScale = TextureScales[fileName];
					return Textures[fileName];
				}
				else
				{
					if (Assets.LoadFromDataStream)
					{
						Bitmap image = null;
						Vector2f size = new Vector2f();
						MemoryStream imageStream = null;

						if (OriginalTextureLoading)
						{
							image = null;
							// In this mode only the image's dimensions are read here, and the
							// stream stays open for the texture constructors below.
							imageStream = Assets.AssetStream(fileName, 0, out texureScale);
							using (var img = System.Drawing.Image.FromStream(imageStream, false, false))
								size = new Vector2f((float)img.PhysicalDimension.Width, (float)img.PhysicalDimension.Height);
							// Rewinds after Image.FromStream has read from the stream, so each
							// later Texture(imageStream, ...) reads from the start.
							imageStream.Position = 0;
						}
						else
						{
							using (MemoryStream memoryStream = Assets.AssetStream(fileName, 0, out texureScale))
							{
								try { image = new Bitmap(memoryStream); }
								catch (System.OutOfMemoryException)
								{
									// The advice shown depends on Assets.GraphicPack, then the
									// process exits, so the return below is never reached.
									var str = Assets.GraphicPack == 1 ? "Try Disabling \"High Resolution Sprites\"." : 
										"Try putting 'originalTextureLoading' in GIBZ's launch arguments to see if that helps at all.\n\n" +
											"If you still have problems; contact the Developer on the Steam Forum for the game, or via email (support@gamedev.example) with your PC Specs.";

									System.Windows.Forms.MessageBox.Show("OutOfMemoryException - Failed to load texture (" + fileName + ").\n\n" + str, "GIBZ");
									Environment.Exit(0);
									return returnTextures;
								}
							}
							size = new Vector2f(image.Width, image.Height);
						}
						
						// Example: a reported limit of 512 becomes 1024 here, while 4096 stays
						// 4096.
						int maxSize = TextureMaxSize < 1024 ? 1024 : TextureMaxSize;

						//Bitmap too big for the graphics card so split into seperate textures
						if (size.X > maxSize || size.Y > maxSize)
						{
							// Each image frame gets its own texture cut from its rectangle, so
							// index i stays aligned with the frame index. Non-image frames and
							// frames of zero or negative width get null.
							if (animatedSpriteData != null) //Get texture data from animated sprite data
							{
								returnTextures.Add(new List<Texture>());
								for (int i = 0; i < animatedSpriteData.Frames.Count; i++)
								{
									//Ignore the Display Object frames
									if (!(animatedSpriteData.Frames[i] is AnimatedSpriteFrame))
										returnTextures[0].Add(null);
									
									else
									{
										AnimatedSpriteFrame frame = (AnimatedSpriteFrame)animatedSpriteData.GetFrame(i);
										if (frame == null || frame.Width <= 0)
										{
											returnTextures[0].Add(null);
											continue;
										}

										Texture textureFromSource = OriginalTextureLoading ? new Texture(imageStream, frame.GetIntRect()) : GetSFMLTexture(image, frame.GetIntRect());
										returnTextures[0].Add(textureFromSource);
									}
								}
							}
							else //Split it into chunk based on the max texture size
							{
								// Example: a 5000x3000 image with maxSize 4096 gives textureNum
								// (2,1). The single row is 3000 high, with columns 4096 and 904
								// wide.
								Vector2u textureNum = new Vector2u((uint)Math.Ceiling(size.X / maxSize), (uint)Math.Ceiling(size.Y / maxSize));

								Vector2i sizeRemaining = new Vector2i((int)size.X, (int)size.Y);
								Vector2i currentCoord = new Vector2i(); 
								for (int row = 0; row < textureNum.Y; row++)
								{
									returnTextures.Add(new List<Texture>());

									int textureHeight = Math.Min(sizeRemaining.Y, maxSize);
									sizeRemaining.Y -= textureHeight;
									// The width budget resets on each row, while the height budget
									// carries over between rows.
									sizeRemaining.X = (int)size.X;

									for (int col = 0; col < textureNum.X; col++)
									{
										int textureWidth = Math.Min(sizeRemaining.X, maxSize);
										sizeRemaining.X -= textureWidth;

										Texture textureFromSource = OriginalTextureLoading ? new Texture(imageStream,new IntRect(currentCoord.X, currentCoord.Y, textureWidth, textureHeight)) : GetSFMLTexture(image, new IntRect(currentCoord.X, currentCoord.Y, textureWidth, textureHeight));
										returnTextures[row].Add(textureFromSource);

										currentCoord.X += textureWidth;
									}

									currentCoord.Y += textureHeight;
									currentCoord.X = 0;
								}
							}
						}
						//Tiny bitmap
						else
						{
							// An image within the limit becomes one texture in a 1x1 grid.
							Texture textureFromSource = OriginalTextureLoading ? new Texture(imageStream) : GetSFMLTexture(image);
							returnTextures.Add(new List<Texture>());
							returnTextures[0].Add(textureFromSource);
						}

						//Dispose of the unused Bitmap object
						if (OriginalTextureLoading)
							imageStream?.Close();
						else 
							image?.Dispose();
					}
					else
					{
						// This file-path branch does no size check, so SFML receives the full
						// image as one texture.
						Texture textureFromSource = new Texture(fileName);
						returnTextures.Add(new List<Texture>());
						returnTextures[0].Add(textureFromSource);
					}

				}

				// Only reached on a miss, because a hit returns earlier. The add happens while the
				// lock is held, so a second caller waiting for the same name finds the entry.
				Textures.Add(fileName, returnTextures);
				TextureScales[fileName] = texureScale;
			}
			return returnTextures;
		}

		/// <summary>
		/// Turns System.Drawing.Bitmaps into SFML.Graphics.Textures
		/// </summary>
		/// <param name="image">Bitmap to turn into a texture</param>
		/// <param name="area">Area of the bitmap to be used in the texture</param>
		/// <returns>SFML.Graphics.Texture of the passed bitmap</returns>
		private static Texture GetSFMLTexture(Bitmap image, IntRect area = new IntRect())
		{
			// The all-zero default rectangle means the whole bitmap, and any other rectangle is
			// clipped to the bitmap. Example: Left 4000 and Width 4096 on a 5000-wide image clips
			// Width to 1000.
			if(area == new IntRect()) area = new IntRect(0, 0, image.Width, image.Height);
			if(area.Left < 0) area.Left = 0;
			if(area.Top < 0) area.Top = 0;
			if(area.Left + area.Width > image.Width) area.Width = image.Width - area.Left;
			if(area.Top + area.Height > image.Height) area.Height = image.Height - area.Top;

			Texture texture = new Texture((uint)area.Width, (uint)area.Height);
			// Format32bppArgb pixels sit in memory as B,G,R,A bytes, which matches the GL_BGRA
			// upload below.
			System.Drawing.Imaging.BitmapData data = image.LockBits(new System.Drawing.Rectangle(area.Left, area.Top, area.Width, area.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

			Texture.Bind(texture);
			// Uploads one row per call, starting each row at Scan0 plus j times Stride, so the
			// bitmap's row padding is never passed to OpenGL.
			for (var j = 0; j < area.Height; ++j) Gl.glTexSubImage2D(Gl.GL_TEXTURE_2D, 0, 0, j, area.Width, 1, Gl.GL_BGRA, Gl.GL_UNSIGNED_BYTE, data.Scan0 + (j * data.Stride));
			Texture.Bind(null);
			// The flush comes before UnlockBits, while the locked pixel memory is still valid.
			Gl.glFlush();

			image.UnlockBits(data);

			return texture;
		}

		/// <summary>
		/// The scale goes on the child sprite, not on the DisplayObject. Smooth is set on the
		/// shared cached texture.
		/// </summary>
		public static DisplayObject GetTextureAsDisplayObject(string fileName, float scale = 1)
		{
			Texture texture = Graphics.GetTexture(fileName, true);
			texture.Smooth = true;
			Sprite sprite = new Sprite(texture);
			DisplayObject drawObject = new DisplayObject();
			drawObject.AddChild(sprite, true, true);
			sprite.Scale = new Vector2f(scale, scale);
			return drawObject;
		}

		public static AnimatedSprite GetAnimatedSprite(Game game, string xmlFileName, bool addToUpdateList = true, bool setFrame = true)
		{
			AnimatedSprite returnAnimatedSprite = new AnimatedSprite(game, GetAnimatedSpriteData(xmlFileName), addToUpdateList, setFrame, false);
			return returnAnimatedSprite;
		}

		public static AnimatedSpriteData GetAnimatedSpriteData(string xmlFileName)
		{
			lock (AnimatedSpriteDatas)
			{
				// The key is FOLDER plus the lowercased name, so names that differ only in case
				// share one entry. The constructor also receives this prefixed, lowercased path.
				xmlFileName = FOLDER + xmlFileName.ToLowerInvariant(); //Lower case is important due to the frame names being lower case

				if (AnimatedSpriteDatas.ContainsKey(xmlFileName) == true)
				{
					return AnimatedSpriteDatas[xmlFileName];
				}
				else
				{
					AnimatedSpriteData animatedSpriteData = new AnimatedSpriteData(xmlFileName);
					AnimatedSpriteDatas.Add(xmlFileName, animatedSpriteData);
					return animatedSpriteData;
				}
			}
		}

		/// <summary>
		/// Unlike the getters, this adds no FOLDER prefix, so fileName must be the stored key.
		/// Disposing affects every holder of the shared grid.
		/// </summary>
		public static bool RemoveTexture(string fileName, bool dispose = true)
		{
			lock (Textures)
			{
				//Make sure not to delete our textures
				if (!Textures.ContainsKey(fileName))
					return false;

				if (dispose)
				{
					foreach (var textureRow in Textures[fileName])
					{
						foreach (var text in textureRow)
						{
							text?.Dispose();
						}
					}

				}
				Textures.Remove(fileName);
			}
			return true;
		}

		public static bool RemoveAnimatedSpriteData(string xmlFileName, bool disposeTextures = true)
		{
			lock (AnimatedSpriteDatas)
			{
				xmlFileName = FOLDER + xmlFileName.ToLowerInvariant(); //Lower case is important due to the frame names being lower case

				//Make sure not to delete our datas
				if (!AnimatedSpriteDatas.ContainsKey(xmlFileName))
					return false;

				// The texture entry is removed only when the data holds textures, keyed by
				// TextureFileName as stored. This takes the Textures lock while the
				// AnimatedSpriteDatas lock is held.
				if(AnimatedSpriteDatas[xmlFileName].Textures != null)
					RemoveTexture(AnimatedSpriteDatas[xmlFileName].TextureFileName, disposeTextures);

				AnimatedSpriteDatas.Remove(xmlFileName);
				return true;
			}
		}

		/// <summary>
		/// Disposes every cached texture and detaches Texture from each animated data before
		/// emptying all three caches, so no data keeps a disposed texture.
		/// </summary>
		public static void ClearAllData()
		{
			lock (Textures)
			{
				foreach (var textureAllRow in Textures.Values)
				{
					foreach (var textureRow in textureAllRow)
					{
						foreach (var text in textureRow)
						{
							text?.Dispose();
						}
					}
				}
				foreach (var data in AnimatedSpriteDatas.Values)
				{
					if (data != null)
						data.Texture = null;
				}
				Textures.Clear();
				TextureScales.Clear();
				AnimatedSpriteDatas.Clear();
			}
		}
	}
}
