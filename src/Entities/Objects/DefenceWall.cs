/*
 * Places a wall sprite at the left or right edge of the level and adds collision polygons that
 * match it. On a Beach level, adding the wall first clears every existing collision shape and
 * removes the three fence objects. LeftSide has to be set before OnAdded runs, and it is sent
 * after the base spawn data.
 */
using TALBETRA.Display;



namespace TALBETRA.Entities.Objects
{
    class DefenceWall : AnimatedSprite
    {



        /// <summary>
        /// Picks the edge the wall is placed on; false puts it on the right edge.
        /// </summary>
        public bool LeftSide = false;

        public DefenceWall(Game Game)
            : base(Game, Graphics.GetAnimatedSpriteData("object/defenceWall.xml"),
                  true, true, false)
        {

            SpawnType = ObjectSpawnType.Object_DefenceWall;


        }

        public override void Init()
        {
            base.Init();

            SyncOverNetwork();

        }

        public override void OnAdded()
        {
            base.OnAdded();

            if (Game.Level is Levels.Beach)
            {
                // Every collision shape in the level is dropped, so only the wall's polygons below
                // remain.
                Game.Level.CollisionShapes.Clear();
                Game.Layer_Objects.RemoveChild((Game.Level as Levels.Beach).FrontFences);
                Game.Layer_Objects.RemoveChild((Game.Level as Levels.Beach).Fence1);
                Game.Layer_Objects.RemoveChild((Game.Level as Levels.Beach).Fence2);
            }

            if (LeftSide)
            {
                Position = new SFML.System.Vector2f(250, 570);

                // The arguments appear to be three polygons, each written as a vertex count
                // followed by that many x,y pairs: 5, 4 and 4 points.
                Game.Level.AddConvexShapes(
                    5, 0, 791, 
                    194, 791, 
                    194, 838, 
                    165, 878, 
                    0, 878, 
                    4, 0, 560, 
                    481, 560, 
                    454, 612, 
                    0, 612, 
                    4, 0, 594, 
                    279, 594, 
                    156, 812, 
                    0, 812);
            }
            else
            {
                // A horizontal scale of -1 mirrors the sprite so it faces inward from the right
                // edge.
                ScaleX = -1;
                Position = new SFML.System.Vector2f(Game.Level.Boundaries.Width - 250, 570);

                // The right-side polygon x values are offsets back from this edge, for example
                // right - 201.
                int right = (int)Game.Level.Boundaries.Width;

              
                    Game.Level.AddConvexShapes(
                        5, right, 878,
                        right - 172, 878,
                        right - 201, 838,
                        right - 201, 787,
                        right, 787,
                        4, right, 612,
                        right - 461, 612,
                        right - 488, 560,
                        right, 560,
                        4, right - 285, 598,
                        right, 598,
                        right, 809,
                        right - 156, 809);
                       
            }
        }


        public override void PackUpdateSpawn(Lidgren.Network.NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);

            // Written after the base spawn data, so UnpackUpdateSpawn has to read it at the same
            // point.
            buffer.Write(LeftSide);
        }


        public override void UnpackUpdateSpawn(Lidgren.Network.NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);

            LeftSide = buffer.ReadBoolean();
        }
    }
}
