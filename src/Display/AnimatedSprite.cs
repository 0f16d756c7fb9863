/*
 * Plays frame-based sprite animations and keeps them in step with a game update loop. It also
 * manages child animations and named points attached to each frame. SetAnimatedSpriteData builds
 * the display tree: a Model container holding any combined tile grid and SpriteObject, which wraps
 * the single Sprite. Update adds up elapsed time and steps frames through SetFrame. For each
 * frame, SetFrame either hides everything, nests a referenced animation, or re-textures Sprite and
 * syncs the Nodes list from the frame's node data. UpdateNode applies each node's transform,
 * visibility, tint and alpha, and events report frame changes and finished playback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SFML.System;
using SFML.Graphics;
using TALBETRA.Entities;
using Microsoft.CSharp;

namespace TALBETRA.Display
{
    internal class AnimatedSprite : TALBETRA.Entities.Entity
    {
		public event EventHandler AdvFrame;
		public event EventHandler AnimationFinished;

		/// <summary>
		/// One-based index of the shown frame; it stays 0 until the first SetFrame, so SetFrame(1)
		/// from the constructor never hits the same-frame early return.
		/// </summary>
		public int CurrentFrame = 0;
		public int TotalFrames = 0;

		private AnimatedSpriteFrame CurrentFrameInfo = null;

		public AnimatedSpriteData Data;
		public SFML.Graphics.Sprite Sprite;
		public DisplayObject SpriteObject;
		public DisplayObject CombinedSprites = null;
		private SFML.System.Vector2f CombinedSpritesSize;

		protected bool InUpdateList = false;
		public bool IsNode = false;

		/// <summary>
		/// Holds both NodePoint markers and child AnimatedSprite nodes, so members are reached
		/// dynamically and each loop checks the type first; NodeDictionary indexes the same objects
		/// by frame node name.
		/// </summary>
		public List<dynamic> Nodes;
		private Dictionary<string, dynamic> NodeDictionary;
		/// <summary>
		/// Position of this sprite in its parent's Nodes list; -1 means it was not created as a
		/// node.
		/// </summary>
		private int NodeNo = -1;
		public bool SortNodeDepths = true;
		public bool ClearNodesOnManuallyStop = true;
		public float TextureOffset = 0;

		public bool VisibleOverride = false;
		public bool IgnoreAnimationTinting = true;
		public bool VisibleLastFrame = true;

		public bool Playing = true;
		private bool _Looping = true;
		public bool Finished = false;
		private bool ManuallyStopped = false;
		public bool PlayInReverse = false;

		// Frame length in seconds
		public float CurrentTime;
		public float FrameLength;
		/// <summary>
		/// One sixtieth of a second, so frames advance at 60 per second unless FrameLength is
		/// changed.
		/// </summary>
		public const float FrameLengthDefault = 0.016666668f;

		public float FPS = 60.0f;

		/// <summary>
		/// Returns the animation currently nested for a reference frame, or null; assignments are
		/// ignored.
		/// </summary>
		public AnimatedSprite Anim
		{
			get { return CurrentNestedAnimatedSprite; }
			set { }
		}
		private AnimatedSprite CurrentNestedAnimatedSprite = null;
		private AnimatedSprite NestedIn = null;

		public bool UnnestedAdvFrameEvents = false;

		public bool AdvFrameEventsEnabled = true;

		public bool RemoveOnAnimationFinish = false;
		public bool RemoveOnAnimationFinishKeepIntact = false;

		public bool Looping
		{
			get { return _Looping;  }
			// Changing looping mode clears Finished so a non-looping sprite can raise
			// AnimationFinished again.
			set { _Looping = value; Finished = false; }
		}

		/// <summary>
		/// addToUpdateList only records intent; registration with the game happens in Init, and
		/// SetAnimatedSpriteData may clear the flag first for a static single frame.
		/// </summary>
		public AnimatedSprite(Game game, AnimatedSpriteData data, bool addToUpdateList = true, bool setFrame = true, bool node = false) : base(game, null, true)
		{
			IsNode = node;

			InUpdateList = addToUpdateList;

			if (data != null) SetAnimatedSpriteData(data, setFrame);
		}

		/// <summary>
		/// Rebuilds the display tree from scratch. With a multi-row Textures grid and at most one
		/// frame, the tiles are laid out as one combined image. Each row is offset by the height of
		/// its first tile, and the total width comes from row 0 only; for example, a 2x2 grid of
		/// 256px tiles gives a 512x512 size.
		/// </summary>
		public void SetAnimatedSpriteData(AnimatedSpriteData data, bool setFrame = true)
		{
			Data = data;

			TotalFrames = Data.Frames.Count;

			Model = new DisplayObject();


			// Check if sprite has its own tilesheet
			if (Data.Texture != null || Data.Textures != null)
			{
				if (Data.Texture != null)
				{
					Sprite = new SFML.Graphics.Sprite(Data.Texture);
				}
				else
				{
					Sprite = new SFML.Graphics.Sprite();


					// Combine textures if single frame animation
					if (Data.Frames.Count <= 1)
					{
						CombinedSprites = new DisplayObject();
						CombinedSpritesSize = new SFML.System.Vector2f(0, 0);
						Vector2f spritePosition = new Vector2f(0, 0);

						for (int y=0; y<Data.Textures.Count; y++)
						{
							for (int x = 0; x < Data.Textures[y].Count; x++)
							{
								SFML.Graphics.Sprite sprite = new SFML.Graphics.Sprite(Data.Textures[y][x]);
								sprite.Position = spritePosition;

								CombinedSprites.AddChild(sprite, true, true);

								spritePosition.X += sprite.Texture.Size.X;
								if (y == 0) CombinedSpritesSize.X += sprite.Texture.Size.X;
							}

							spritePosition.Y += Data.Textures[y][0].Size.Y;
							spritePosition.X = 0;
							CombinedSpritesSize.Y += Data.Textures[y][0].Size.Y;
						}

						Model.AddChild(CombinedSprites);
					}
				}
			}
			else Sprite = new SFML.Graphics.Sprite();


			SpriteObject = new DisplayObject();
			SpriteObject.AddChild(Sprite, true, true);

			Model.AddChild(SpriteObject);

			AddChild(Model);


			// Create containers for node sprites
			Nodes = new List<dynamic>();
			NodeDictionary = new Dictionary<string, dynamic>();


			// Handle scaling for textures in this animation
			if (!IsNode && Data.TextureScale != 1)
			{
				Model.Scale = new SFML.System.Vector2f(Data.TextureScale, Data.TextureScale);
			}


			// Finish
			CurrentTime = 0;
			FrameLength = FrameLengthDefault;

			if (setFrame) SetFrame(1);

			// If just a single frame with no nested animation then no need to update
			if (InUpdateList && Data.Frames.Count == 1 && CurrentNestedAnimatedSprite == null) InUpdateList = false;
		}

		public override void Init()
		{
			// Only sprites flagged for updates are registered; nested and node sprites are created
			// with the flag off and are driven by their owner's UpdateChildren instead.
			if (InUpdateList) this.Game.AddToUpdateList(this);
		}

		public override void Deinit()
		{
			if (InUpdateList) this.Game.RemoveFromUpdateList(this);
		}

		public void AddToUpdateList()
		{
			InUpdateList = true;
			Init();
		}

		public void SetDefaultFrameLength()
		{
			FrameLength = FrameLengthDefault;
		}

		/// <summary>
		/// The while loop lets a large dt advance several frames in one call. For example, dt 0.05
		/// with the default 0.0167 frame length steps about three frames and carries the remainder
		/// forward. Reaching the last frame through SetFrame already raises AnimationFinished and
		/// sets Finished, so the non-looping branch only stops playback and does not raise the
		/// event a second time.
		/// </summary>
		public override void Update(float dt)
		{
			if (!Playing || TotalFrames == 1)
			{
				UpdateChildren(dt);
			}
			else
			{
				CurrentTime += dt;

				while (CurrentTime >= FrameLength)
				{
					// A frame change can stop playback, for instance through an AnimationFinished
					// handler, so the loop exits without consuming the rest of the time.
					if (!Playing) return;


					if (PlayInReverse)
					{
						if (Looping || CurrentFrame > 1)
						{
							if (CurrentFrame == 1) SetFrame(TotalFrames);
							else PrevFrame(dt);
						}
						else
						{
							bool finishRaised = Finished;
							Finished = true;
							Playing = false;

							if (!finishRaised) OnAnimationFinished();
						}
					}
					else
					{
						if (Looping || CurrentFrame < TotalFrames)
						{
							if (CurrentFrame == TotalFrames) SetFrame(1);
							else NextFrame(dt);
						}
						else
						{
							bool finishRaised = Finished;
							Finished = true;
							Playing = false;

							if (!finishRaised) OnAnimationFinished();
						}
					}

					CurrentTime -= FrameLength;
				}

				UpdateChildren(dt);
			}
		}

		/// <summary>
		/// Paused or single-frame sprites still drive their nested animation and any visible sprite
		/// nodes, which lets children keep animating while the parent stands still.
		/// </summary>
		public void UpdateChildren(float dt)
		{
			if (CurrentNestedAnimatedSprite != null) CurrentNestedAnimatedSprite.Update(dt);


			for (int i=0; i<Nodes.Count; i++)
			{
				if (!(Nodes[i] is AnimatedSprite) || !Nodes[i].Visible) continue;

				Nodes[i].Update(dt);
			}
		}

		/// <summary>
		/// Clamps the request to 1..TotalFrames and returns false when the frame is unchanged, so
		/// PrevFrame from frame 1 asks for 0 and lands on 1. Finished is recomputed on every
		/// change, depending on direction, before the frame content is applied.
		/// </summary>
		public bool SetFrame(int number, float dt = 0)
		{
			if (number <= 0) number = 1;
			if (number > TotalFrames) number = TotalFrames;


			if (CurrentFrame == number) return false;


			CurrentFrame = number;

			Finished = (!PlayInReverse && CurrentFrame == TotalFrames) || (PlayInReverse && CurrentFrame == 1);
			if (Finished) OnAnimationFinished();


			if (CurrentNestedAnimatedSprite != null)
			{
				// Any nested animation from the previous frame is detached first, so at most one
				// nested animation exists at a time.
				RemoveChild(CurrentNestedAnimatedSprite, false, true);
				if (CurrentNestedAnimatedSprite != null) CurrentNestedAnimatedSprite.NestedIn = null;
				CurrentNestedAnimatedSprite = null;
			}


			// A null frame entry hides the sprite and every sprite node and pauses them; recording
			// VisibleLastFrame as false makes them restart from frame 1 when shown again.
			if (Data.Frames[CurrentFrame - 1] == null) /*End of animation*/
			{
				SpriteObject.Visible = false;

				// Hide all nodes
				for (int i = 0; i < Nodes.Count; i++)
				{
					if (Nodes[i] is NodePoint) continue;

					Nodes[i].VisibleLastFrame = false;
					Nodes[i].Visible = false;
					Nodes[i].Playing = false;
				}

				return true;
			}
			else if (Data.Frames[CurrentFrame - 1] is AnimatedSpriteDataReference/*Nested animation*/)
			{
				SpriteObject.Visible = false;

				// The nested animation is not put in the update list; UpdateChildren advances it.
				// It is also given the current tint when that tint is not white.
				CurrentNestedAnimatedSprite = new AnimatedSprite(this.Game, Data.Frames[CurrentFrame - 1].Data, false);
				CurrentNestedAnimatedSprite.Position = Data.Frames[CurrentFrame - 1].Origin;

				this.AddChild(CurrentNestedAnimatedSprite);

				CurrentNestedAnimatedSprite.NestedIn = this;

				if (TintColor != SFML.Graphics.Color.White) CurrentNestedAnimatedSprite.SetColor(TintColor, true);

				if (AdvFrameEventsEnabled) AdvFrame?.Invoke(this, EventArgs.Empty);


				return false;
			}
			else
			{
				SpriteObject.Visible = true;


				// Update this sprite
				CurrentFrameInfo = Data.GetFrame(CurrentFrame - 1);

				if (CombinedSprites == null)
				{
					if (Data.Texture == null && Data.Textures != null)
					{
						if (Data.Textures[0].Count > CurrentFrame - 1)
						{
							if (Data.Textures[0][CurrentFrame - 1] == null)
							{
								// Look back for most recent valid texture
								int c = CurrentFrame - 2;
								while (c > 0 && Data.Textures[0][c] == null) c--;
								if (c > 0 && Data.Textures[0][c] != null) Sprite.Texture = Data.Textures[0][c];
							}
							else Sprite.Texture = Data.Textures[0][CurrentFrame - 1];

							// With separate per-frame textures, each frame's rect starts at the
							// texture's top-left corner and uses the frame's width and height.
							Sprite.TextureRect = new IntRect(0, 0, CurrentFrameInfo.Width, CurrentFrameInfo.Height);
						}
					}
					else
					{
						// TextureOffset trims that many pixels off the top of the frame's rect and
						// raises the origin to match. Example: rect height 64 with offset 10 gives
						// top+10 and height 54.
						if (TextureOffset != 0) { IntRect frameRect = GetIntRect(); Sprite.TextureRect = new IntRect(frameRect.Left, frameRect.Top + (int)TextureOffset, frameRect.Width, frameRect.Height - (int)TextureOffset); }
						else Sprite.TextureRect = GetIntRect();
					}

					if (TextureOffset != 0) Sprite.Origin = new Vector2f(CurrentFrameInfo.Origin.X, CurrentFrameInfo.Origin.Y - TextureOffset);
					else Sprite.Origin = CurrentFrameInfo.Origin;


					// Handle scaling for textures in this animation
					if (!IsNode && Data.TextureScale != 1)
					{
						Model.Scale = new SFML.System.Vector2f(Data.TextureScale, Data.TextureScale);
					}
				}
				else
				{
					// A combined tile grid is drawn as one image, so only its origin follows the
					// frame.
					CombinedSprites.Origin = CurrentFrameInfo.Origin;
				}


				// Hide nodes not in frame, remove null nodes from animation sprites and disable nested animations
				for (int i=0; i<Nodes.Count; i++)
				{
					if (Nodes[i] is NodePoint) continue;

					if (ClearNodesOnManuallyStop && ManuallyStopped)
					{
						if (Nodes[i] != null)
						{
							if (Nodes[i].Parent != null) Nodes[i].Parent.RemoveChild(Nodes[i]);
						}
					}
					else
					{
						Nodes[i].VisibleLastFrame = Nodes[i].Visible;
						Nodes[i].Visible = false;
						Nodes[i].Playing = false;
					}
				}

				// After a manual stop the node lists are emptied, so the frame's nodes below are
				// built again as fresh objects.
				if (ClearNodesOnManuallyStop && Nodes.Count > 0 && ManuallyStopped)
				{
					Nodes.Clear();
					NodeDictionary.Clear();
				}


				// Index in Model of the last sprite node placed during this frame, used to stack
				// later nodes after it.
				int highestIndex = -1;

				bool childrenFound = false;
				int numVisible = Nodes.Count;


				// Update nodes
				for (int i=0; i < CurrentFrameInfo.Nodes.Count; i++)
				{
					dynamic child = null;

					AnimatedSpriteFrameNode nodeInfo = CurrentFrameInfo.Nodes[i];

					if (numVisible > 0)
					{
						int index = Nodes.FindIndex(n => n.Name == nodeInfo.Name);

						if (index >= 0) child = Nodes[index];
					}

					if (child != null)
					{
						if (nodeInfo.IsPoint) child.Position = new Vector2f(nodeInfo.X, nodeInfo.Y);
						else
						{
							UpdateNode(child, nodeInfo, dt);

							highestIndex = Model.GetChildIndex(child);
						}
					}
					else
					{
						if (nodeInfo.IsPoint)
						{
							child = new NodePoint(nodeInfo.Name, nodeInfo.X, nodeInfo.Y, this);

							Nodes.Add(child);
							NodeDictionary.Add(nodeInfo.Name, child);
						}
						else
						{
							child = new AnimatedSprite(this.Game, nodeInfo.Data, false, true, true);

							child.Name = nodeInfo.Name;

							child.ClearNodesOnManuallyStop = ClearNodesOnManuallyStop;

							// A negative start time cancels the dt that this sprite's
							// UpdateChildren will add in the same tick, so the new node holds its
							// first frame for a full frame length.
							if (dt != 0) child.CurrentTime = -dt;

							UpdateNode(child, nodeInfo);



							int highestIndex2 = Model.GetChildIndex(SpriteObject);


							// Nodes with positive depth go above SpriteObject, each after the
							// previously placed node where possible. Other nodes are inserted at
							// SpriteObject's index, which pushes the main sprite above them.
							if (nodeInfo.Depth > 0)
							{
								if (highestIndex == -1 && highestIndex2 < Model.NumChildren) Model.AddChildAt(child, highestIndex2 + 1);
								else if (highestIndex == -1 || highestIndex + 2 >= Model.NumChildren || highestIndex < highestIndex2)
								{
									Model.AddChild(child);
									childrenFound = true;
								}
								else Model.AddChildAt(child, highestIndex + 2);
							}
							else Model.AddChildAt(child, highestIndex2);


							(child as AnimatedSprite).NodeNo = Nodes.Count;

							Nodes.Add(child);
							NodeDictionary.Add(nodeInfo.Name, child);


							// Apply current tint to the new node
							if (TintColor != SFML.Graphics.Color.White)
							{
								child.SetColor(TintColor);
							}
						}
					}


					// Make sure nested animations are above the main animation
					if (SortNodeDepths && child != null && child is AnimatedSprite)
					{
						if (nodeInfo.Depth > 0) Model.MoveChildToTop(child);

						highestIndex = Model.GetChildIndex(child);
					}
				}



				// When a nested node appended a child at the end of its Model, the owning sprite
				// re-applies this node's transform and visibility through its own frame data.
				if (NodeNo != -1 && childrenFound && Parent is AnimatedSprite) (Parent as AnimatedSprite).UpdateNode(this);



				// Frame events normally go to the enclosing sprite's AdvFrame with this sprite as
				// sender; UnnestedAdvFrameEvents makes this sprite raise its own event instead.
				if (UnnestedAdvFrameEvents && AdvFrameEventsEnabled) AdvFrame?.Invoke(this, EventArgs.Empty);
				else if (NestedIn != null && NestedIn.AdvFrameEventsEnabled) NestedIn?.AdvFrame?.Invoke(this, EventArgs.Empty);


				return true;
			}
		}

		/// <summary>
		/// Builds an affine matrix from the frame data, with A and C plus X in the first row and B
		/// and D plus Y in the second. A node that was hidden last frame restarts at frame 1 with a
		/// negative start time. VisibleOverride keeps a node hidden with Hide from being re-shown
		/// or replayed.
		/// </summary>
		public void UpdateNode(AnimatedSprite node, AnimatedSpriteFrameNode nodeInfo, float dt = 0)
		{
			node.TransformB = new SFML.Graphics.Transform((float)nodeInfo.A, (float)nodeInfo.C, nodeInfo.X, (float)nodeInfo.B, (float)nodeInfo.D, nodeInfo.Y, 0, 0, 1);

			if (!node.VisibleOverride)
			{
				if (!node.ManuallyStopped)
				{
					if (!node.VisibleLastFrame)
					{
						node.SetFrame(1);
						node.CurrentTime = -dt;
					}

					node.Play();
				}

				node.Visible = true;
			}

			if (!node.IgnoreAnimationTinting || !IgnoreAnimationTinting)
			{
				if (node.Shader != null)
				{
					// Shader tint components are divided by 256, so a channel of 255 becomes about
					// 0.996.
					node.Shader.SetUniform("tintColour", new SFML.Graphics.Glsl.Vec4(nodeInfo.TintColour.R / 256.0f, nodeInfo.TintColour.G / 256.0f, nodeInfo.TintColour.B / 256.0f, nodeInfo.TintColour.A / 256.0f));
					node.Shader.SetUniform("tintMultiplier", nodeInfo.TintMultiplier);
				}
				else node.SetColor(nodeInfo.TintColour,  true);
			}

			// An alpha of -1 leaves the node's base alpha alone; 0.5 becomes byte 127.
			if (nodeInfo.Alpha != -1) node.SetBaseAlpha((byte)(255 * nodeInfo.Alpha), true);
		}

		/// <summary>
		/// Looks up this node's entry by name in the current frame's data, so the lookup does
		/// nothing if the node is not named in that frame.
		/// </summary>
		public void UpdateNode(AnimatedSprite node)
		{
			int index = CurrentFrameInfo.Nodes.FindIndex(n => n.Name == node.Name);

			if (index != -1) UpdateNode(node, CurrentFrameInfo.Nodes[index]);
		}

		/// <summary>
		/// In numbered mode, the exact name wins only if that node is visible, or hidden through
		/// Hide when evenIfHidden is set. Otherwise it tries numbered variants in order, for
		/// example "arm1" through "arm10", and returns the first that qualifies. Plain mode returns
		/// the node whatever its visibility.
		/// </summary>
		public dynamic GetNode(string name, bool currentNumberedVersion = false, int maxNumber = 10, bool evenIfHidden = false)
		{
			if (currentNumberedVersion)
			{
				if (NodeDictionary.ContainsKey(name) && (NodeDictionary[name].Visible || evenIfHidden && NodeDictionary[name].VisibleOverride)) return NodeDictionary[name];
				else
				{
					for (int i = 1; i <= maxNumber; i++)
					{
						string curName = name + i.ToString();

						if (NodeDictionary.ContainsKey(curName) && (NodeDictionary[curName].Visible || evenIfHidden && NodeDictionary[curName].VisibleOverride)) return NodeDictionary[curName];
					}

					return null;
				}
			}
			else
			{
				if (NodeDictionary.ContainsKey(name)) return NodeDictionary[name];
				else return null;
			}
		}

		public bool NodeExists(string name, bool mustBeVisible = true)
		{
			dynamic node = GetNode(name, false, 10);

			return (node != null && (!mustBeVisible || node is DisplayObject && ((DisplayObject)node).Visible));
		}

		public void NextFrame(float dt = 0)
		{
			SetFrame(Math.Min(CurrentFrame + 1, TotalFrames), dt);
		}

		public void PrevFrame(float dt = 0)
		{
			SetFrame(Math.Max(CurrentFrame - 1, 0), dt);
		}

		/// <summary>
		/// The ManuallyStopped flag makes UpdateNode leave this node paused, and with
		/// ClearNodesOnManuallyStop the next frame change discards its nodes.
		/// </summary>
		public void Stop()
		{
			Playing = false;
			ManuallyStopped = true;
		}

		public void Play()
		{
			Playing = true;
			ManuallyStopped = false;

			Finished = false;
		}

		public void GotoAndPlay(int number)
		{
			Play();
			SetFrame(number);
		}

		public void GotoAndStop(int number)
		{
			Stop();
			SetFrame(number);
		}

		public bool OnLastFrame()
		{
			return (CurrentFrame == TotalFrames);
		}

		public IntRect GetIntRect()
		{
			return CurrentFrameInfo.GetIntRect();
		}

		public SFML.Graphics.Sprite GetSprite()
		{
			return (Sprite == null ? Anim.Sprite : Sprite);
		}

		/// <summary>
		/// Takes the sprite's global bounds and scales both size and offset by the absolute product
		/// of this and the parent's X scale and by TextureScale. It then shifts the result by
		/// GlobalPosition. For example, scale -2 with TextureScale 0.5 multiplies by 1.
		/// </summary>
		public FloatRect GetBounds()
		{
			FloatRect bounds = GetSprite().GetGlobalBounds();

			float parentScaleMultiplier = Math.Abs(ScaleX * (Parent == null ? 1 : Parent.ScaleX));

			bounds.Width *= parentScaleMultiplier * Data.TextureScale;
			bounds.Height *= parentScaleMultiplier * Data.TextureScale;

			bounds.Left *= parentScaleMultiplier * Data.TextureScale;
			bounds.Top *= parentScaleMultiplier * Data.TextureScale;

			Vector2f gPos = GlobalPosition();

			bounds.Left += gPos.X;
			bounds.Top += gPos.Y;

			return bounds;
		}


		/// <summary>
		/// With a combined grid, size comes from the whole grid rather than the current frame rect;
		/// without a Sprite, it defers to the nested animation.
		/// </summary>
		public override float Width { get { if (CombinedSprites != null) return CombinedSpritesSize.X * Data.TextureScale; else return (Sprite == null ? Anim.Width : Sprite.TextureRect.Width * Data.TextureScale); } set { } }
		public override float Height { get { if (CombinedSprites != null) return CombinedSpritesSize.Y * Data.TextureScale; else return (Sprite == null ? Anim.Height : Sprite.TextureRect.Height * Data.TextureScale); } set { } }

		public Vector2f SpriteOrigin { get { if (CombinedSprites != null) return CombinedSprites.Origin * Data.TextureScale; else return (Sprite == null ? Anim.SpriteOrigin : Sprite.Origin * Data.TextureScale); } set { } }
		public Vector2f SpriteOriginTexture { get { if (CombinedSprites != null) return CombinedSprites.Origin; else return (Sprite == null ? Anim.SpriteOrigin : Sprite.Origin); } set { } }


		/// <summary>
		/// Setting VisibleOverride tells the owner's UpdateNode not to show this node again on
		/// later frames, until Show clears it.
		/// </summary>
		public void Hide()
		{
			if (!Visible) return;

			VisibleOverride = true;
			Visible = false;
		}

		public void Show()
		{
			if (Visible) return;

			VisibleOverride = false;
			Visible = true;
		}

		/// <summary>
		/// Multiplies the base colour by the tint channel by channel. For example, base red 200
		/// with tint red 128 gives about 100. With ignoreAlpha, the sprite keeps its current alpha.
		/// The same colour is copied onto every tile of a combined grid.
		/// </summary>
		public override void UpdateColor(bool colorChildren = false, bool ignoreAlpha = false)
		{
			base.UpdateColor(colorChildren, ignoreAlpha);

			if (Sprite != null)
			{
				Color c;

				if (BaseColor != SFML.Graphics.Color.White) c = ignoreAlpha ? new Color((byte)(BaseColor.R * (TintColor.R / 255.0f)), (byte)(BaseColor.G * (TintColor.G / 255.0f)), (byte)(BaseColor.B * (TintColor.B / 255.0f)), Sprite.Color.A) : new Color((byte)(BaseColor.R * (TintColor.R / 255.0f)), (byte)(BaseColor.G * (TintColor.G / 255.0f)), (byte)(BaseColor.B * (TintColor.B / 255.0f)), (byte)(BaseColor.A * (TintColor.A / 255.0f)));
				else c = ignoreAlpha ? new Color(TintColor.R, TintColor.G, TintColor.B, Sprite.Color.A) : TintColor;

				Sprite.Color = c;
				if (CombinedSprites != null)
				{
					for (int i=0; i<CombinedSprites.NumChildren; i++) ((SFML.Graphics.Sprite)CombinedSprites.GetChildAt(i)).Color = c;
				}
			}
		}

		/// <summary>
		/// Base colour spreads to sprite nodes unless a node has IgnoreTinting set.
		/// </summary>
		public override void SetBaseColor(SFML.Graphics.Color color, bool colorChildren = true, bool ignoreAlpha = false)
		{
			base.SetBaseColor(color, colorChildren, ignoreAlpha);

			if (colorChildren)
			{
				for (int i = 0; i < Nodes.Count; i++)
				{
					if (Nodes[i] is AnimatedSprite && !Nodes[i].IgnoreTinting) Nodes[i].SetBaseColor(color, colorChildren, ignoreAlpha);
				}
			}
		}

		protected virtual void OnAnimationFinished()
		{
			AnimationFinished?.Invoke(this, EventArgs.Empty);

			// Removes this sprite from its parent, passing RemoveOnAnimationFinishKeepIntact
			// through to RemoveChild.
			if (RemoveOnAnimationFinish && Parent != null) Parent.RemoveChild(this, RemoveOnAnimationFinishKeepIntact, true);
		}

		/// <summary>
		/// An offset of 0 restores the frame's own rect and origin. Any other value trims the
		/// sprite's current rect from the top and raises the origin by the same amount.
		/// </summary>
		public void OffsetTexture(float offset)
		{
			if (TextureOffset == offset) return;

			TextureOffset = offset;

			if (Sprite != null)
			{
				if (TextureOffset == 0)
				{
					Sprite.TextureRect = GetIntRect();
					Sprite.Origin = CurrentFrameInfo.Origin;
				}
				else
				{
					Sprite.TextureRect = new IntRect(Sprite.TextureRect.Left, Sprite.TextureRect.Top + (int)TextureOffset, Sprite.TextureRect.Width, Sprite.TextureRect.Height - (int)TextureOffset);
					Sprite.Origin = new Vector2f(CurrentFrameInfo.Origin.X, CurrentFrameInfo.Origin.Y - TextureOffset);
				}
			}
		}

		public override Vector2f PositionTransformed()
		{
			// With a texture scale other than 1, the position is run through TransformB and then
			// multiplied by the scale.
			if (Data.TextureScale == 1) return base.PositionTransformed();
			else return TransformB.TransformPoint(Position) * Data.TextureScale;
		}
	}
}
