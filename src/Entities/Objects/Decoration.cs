/*
 * Places a single, stopped sprite frame in the level as an entity at 0.8 scale, optionally
 * mirrored horizontally. It syncs over the network except on two levels. PackUpdateSpawn writes
 * the animation name, frame, position and mirror flag, and UnpackUpdateSpawn reads them back in
 * the same order to rebuild the sprite.
 */
using Lidgren.Network;
using TALBETRA.Levels;
using TALBETRA.Display;
using TALBETRA.Effects.Particles;
using SFML.System;
using SFML.Graphics;

namespace TALBETRA.Entities.Objects
{
    class Decoration : Entity
    {
        string Animation;

        /// <summary>
        /// Leaves Animation and Model unset; UnpackUpdateSpawn creates the sprite.
        /// </summary>
        public Decoration(Game game) : base(game, null, true)
		{
            SpawnType = ObjectSpawnType.Decoration;
		}

        public Decoration(Game game, string anim, int frame, Vector2f position, float scaleX = 1.0f) : base(game, null, true)
        {
            SpawnType = ObjectSpawnType.Decoration;
            Animation = anim;
            Model = Graphics.GetAnimatedSprite(Game, Animation);
            AddChild(Model);
            Model.GotoAndStop((int)frame);
            Position = position;
            Scale = new Vector2f(0.8f * scaleX, 0.8f);
        }

		public override void Init()
		{
			base.Init();
			if (Game.CurrentLevel != Game.LEVEL.BASE_DEFENCE_FOREST && !(Game.CurrentLevel == Game.LEVEL.CHURCH_YARD))
				SyncOverNetwork();
		}

        public override void PackUpdateSpawn(NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);
            buffer.Write(Animation);
            buffer.Write((byte)Model.CurrentFrame);
            buffer.Write((short)Position.X);
            buffer.Write((short)Position.Y);
            // Only the sign of the scale is sent, so a local scaleX of -1.5 (X scale -1.2) arrives
            // as -0.8.
            buffer.Write(ScaleX < 0.0f);
        }

        public override void UnpackUpdateSpawn(NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);
            Animation = buffer.ReadString();
            Model = Graphics.GetAnimatedSprite(Game, Animation);
            AddChild(Model);
            Model.GotoAndStop(buffer.ReadByte());
            SetPosition((float)buffer.ReadInt16(), (float)buffer.ReadInt16());
            Scale = new Vector2f(0.8f * (buffer.ReadBoolean() ? -1 : 1), 0.8f);
        }
    }
}
