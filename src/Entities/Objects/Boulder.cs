/*
 * Simulates a boulder that arcs through the air and explodes where it lands. The entity's Position
 * stays fixed on the landing line while Model.Y holds the sprite's height above it. Update spins
 * the model, pulls it down with 1.5 times gravity, and keeps the shadow and trail in step with it.
 * Once the model reaches ground level, the boulder damages and knocks back nearby physical
 * entities and leaves a decal. On the server it also spawns fire and two fans of rocks through the
 * source, then removes itself. PackUpdate and UnpackUpdate move the same fields in the same order.
 */
using Lidgren.Network;
using SFML.Graphics;
using SFML.System;
using System;
using TALBETRA.Display;
using TALBETRA.Entities.Characters;
using TALBETRA.Entities.Objects.Base;

namespace TALBETRA.Entities.Objects
{
    class Boulder : Entity
    {
        /// <summary>
        /// X drives the entity's X, while Y drives Model.Y, the height offset, rather than
        /// Position.Y.
        /// </summary>
        Vector2f Velocity = new Vector2f();
        Entity SourceObject;
        float RotateSpeed;
        /// <summary>
        /// Kept as a float because interpolating a byte alpha directly would lose the small
        /// fractional steps.
        /// </summary>
        float ShadowAlpha = 0f;
        Effects.Shadow Shadow;
        Effects.Trail Trail;

        float Angle;
        float InitSpeed;

        /// <summary>
        /// Applied only when the hit entity is a Rupert; every other damaged entity takes 50000.
        /// </summary>
        public uint DamageAgainstPlayers = 20000;

        // Create - Internal
        public Boulder( Game Game ) : base( Game, Graphics.GetAnimatedSprite( Game, "object/boulder.xml", true, true ), true )
        {
            // Position and velocity stay at their defaults here until UnpackUpdate fills them from
            // the network.
            Setup();
        }

        // Create
        public Boulder( Game Game, float angle, Vector2f pos, Entity sourceObject ) : base( Game, Graphics.GetAnimatedSprite( Game, "object/boulder.xml", true, true ), true )
        {
            Position = new Vector2f( pos.X, pos.Y );

            // Subtracting pos.Y puts the sprite at an absolute Y between -150 and -100. With pos.Y
            // = 400, for example, Model.Y lies between -550 and -500, and the boulder falls from
            // there to pos.Y.
            Model.Y = Utils.RandomInt( -150, -100 ) - pos.Y;

            SourceObject = sourceObject;
            Angle = angle;
            InitSpeed = Utils.RandomInt( 800, 1400 );
            // Angle is in radians. With angle 0 and speed 1000 the velocity is (1000, 0), so the
            // boulder starts moving horizontally.
            Velocity = new Vector2f( ( float )Math.Cos( Angle ) * InitSpeed, ( float )Math.Sin( Angle ) * InitSpeed );

            Setup();
        }

        private void Setup()
        {
            SpawnType = ObjectSpawnType.Boulder;

            Model.Rotation = Utils.RandomInt( 0, 359 );

            if ( Utils.RandomInt( 0, 1 ) == 1 )
                Model.ScaleX = -1;
            if ( Utils.RandomInt( 0, 1 ) == 1 )
                Model.ScaleY = -1;

            RotateSpeed = Utils.RandomInt( 10, 145 );

            Shadow = new Effects.Shadow();
            AddChildAt( Shadow, 0, true );
            // Starts fully transparent; Update fades it in toward 60.
            Shadow.Alpha = 0;
            UpdateShadow();

            Trail = new Effects.Trail( Game );
            Trail.LineColor = new Color( 255, 255, 255, 100 );
            Trail.Thickness = 150;
            Trail.FadeSpeed = 382;
            Trail.SetTexture( Graphics.GetTexture( "effect/trail.png", true ) );
            // Seeds the trail at the sprite's drawn point, Y + Model.Y, which is the same point
            // Update appends each frame.
            Trail.ShiftTrail( new Vector2f( X, Y + Model.Y ) );
            Game.Layer_OtherAbove.AddChild( Trail, true, true );
        }

        public override void Init()
        {
            base.Init();

            // Intentionally network spawned
            SyncOverNetwork( -1, true, false, false );
        }

        public override void Update( float dt )
        {
            base.Update( dt );

            Model.Rotate( RotateSpeed * dt );
            // Gravity changes only the Y velocity, which moves Model.Y, so the entity's own Y
            // never moves.
            Velocity.Y += Game.Gravity * 1.5f * dt;

            X += Velocity.X * dt;
            float velocity = Velocity.Y * dt;
            Model.Y += velocity;

            if ( ShadowAlpha < 60 )
            {
                // Moves a 5*dt fraction of the remaining gap toward 60 each frame, so the shadow
                // fades in over roughly a fraction of a second.
                ShadowAlpha = Utils.LinearInterpolate( ShadowAlpha, 60, 5 * dt );
                Shadow.Alpha = ( byte )ShadowAlpha;
            }

            UpdateShadow();

            Trail.AddTrail( new Vector2f( X, Y + Model.Y ) );

            // Predicts the next step's position. With Model.Y = -80, Velocity.Y = 600 and dt =
            // 0.016, the sum is -80 + 72 + 9.6 = 1.6, which is at least 0, so the boulder explodes
            // this frame.
            if ( Model.Y + 72 + Velocity.Y * dt >= 0 )
            {
                // Create explosion
                Audio.PlaySound( "misc/SFX_tntExplode.ogg", 4, -1, Audio.VolumeScaleBasedOnPos( X, Game.Camera ), 1 );

                var explosion = Graphics.GetAnimatedSprite( Game, "effect/explosion.xml", true, true );
                explosion.RemoveOnAnimationFinish = true;
                explosion.Position = new Vector2f( X, Y );
                explosion.ScaleX = ( Utils.RandomInt( 0, 1 ) == 1 ) ? -1 : 1;

                explosion.GetNode( "decal" ).Hide();

                Game.Layer_Objects.AddChild( explosion, true, true );

                CollisionEntity collisionEntity;
                PhysicalEntity Physical;

                for ( int i = 0; i < Game.Level.CollisionList.Count; i++ )
                {
                    collisionEntity = Game.Level.CollisionList[i];

                    Physical = collisionEntity as PhysicalEntity;
                    // Wizards and non-physical collision entries are never hit by the blast.
                    if ( Physical == null || Physical is Wizard )
                        continue;

                    // Distance check for base object
                    if ( collisionEntity is BaseObject )
                    {
                        // BaseObjects need a convex body and are tested against a 180 radius
                        // circle at the offset between the two positions. Every other entity needs
                        // a rectangle base, tested in world coordinates. Anything lacking the
                        // matching shape is skipped.
                        if ( !( collisionEntity.Collision_Body is ConvexShape ) || !Collision.PolygonIntersectsCircle( Position - collisionEntity.Position, 180, collisionEntity.Collision_Body ) )
                            continue;
                    }
                    else if ( !( collisionEntity.Collision_Base is RectangleShape ) || !Collision.CircleRectangleCollision( Position, 180, collisionEntity.Collision_Base, collisionEntity.Position ) )
                        continue;

                    if ( collisionEntity is Zombie )
                    {
                        // Each of parts 2, 3, 4 and 0 gets its own random roll. Only part 2 also
                        // requires the zombie to be alive.
                        if ( Utils.RandomInt( 0, 1 ) == 0 && !( collisionEntity as PhysicalEntity ).IsDead() )
                            ( ( Zombie )collisionEntity ).DamageBodyPart( 2, 15000, SourceObject, true, DamageType.EXPLOSIVE, true );
                        if ( Utils.RandomInt( 0, 1 ) == 0 )
                            ( ( Zombie )collisionEntity ).DamageBodyPart( 3, 15000, SourceObject, true, DamageType.EXPLOSIVE, true );
                        if ( Utils.RandomInt( 0, 1 ) == 0 )
                            ( ( Zombie )collisionEntity ).DamageBodyPart( 4, 15000, SourceObject, true, DamageType.EXPLOSIVE, true );
                        if ( Utils.RandomInt( 0, 1 ) == 0 )
                            ( ( Zombie )collisionEntity ).DamageBodyPart( 0, 15000, SourceObject, true, DamageType.EXPLOSIVE, true );
                    }

                    if ( !( collisionEntity as PhysicalEntity ).IsDead() )
                        ( collisionEntity as PhysicalEntity ).Damage( ( uint )( collisionEntity is Rupert ? DamageAgainstPlayers : 50000 ), DamageType.EXPLOSIVE, SourceObject, null );
                    if ( collisionEntity is Character )
                        ( collisionEntity as Character ).KnockBack( new Vector2f( ( ( ( collisionEntity is Rupert ) ? 1000 : 1800 ) * ( collisionEntity.X > X ? 1 : -1 ) ), 0 ) );
                }

                // Create decal
                var decal = Graphics.GetAnimatedSprite( Game, "effect/explosionDecal.xml", true, true );
                // Placed relative to the explosion sprite, 10 left and 9 below it.
                decal.Position += new Vector2f( explosion.X - 10, explosion.Y + 9 );
                decal.SetScale( Utils.RandomInt( 90, 100 ) / 100.0f );
                if ( Utils.RandomInt( 0, 1 ) == 1 )
                    decal.ScaleX = -decal.ScaleX;
                if ( Utils.RandomInt( 0, 1 ) == 1 )
                    decal.ScaleY = -decal.ScaleY;

                Game.Level.AddDecal( decal );

                // Spawn fire
                if ( Game.IsServer )
                {
                    int num = Utils.RandomInt( 3, 5 );
                    if ( SourceObject is Wizard )
                    {
                        for ( int i = 0; i < num; i++ )
                            ( ( Wizard )SourceObject ).SpawnFire( explosion.Position + new Vector2f( Utils.RandomInt( -70, 70 ), Utils.RandomInt( -55, 55 ) ), 40, 100 );
                    }

                    // Rocks
                    num = Utils.RandomInt( 4, 6 );
                    for ( int i = 0; i < num; i++ )
                    {
                        // This first fan starts just left of the boulder and targets 150 to 600 to
                        // its left. The second fan mirrors it to the right.
                        Vector2f attackPos = Position + new Vector2f( Utils.RandomInt( -60, -4 ), Utils.RandomInt( -100, 10 ) );
                        Vector2f targetPos = new Vector2f( X - Utils.RandomInt( 150, 600 ), Y + Utils.RandomInt( -300, 175 ) );
                        float angle = ( ( Wizard )SourceObject ).RockThrower.CalculateAngle( attackPos, targetPos, ( Utils.RandomInt( 0, 1 ) == 1 ) );

                        var id = ( ( Wizard )SourceObject ).RockThrower.SpawnProjectiles( attackPos, angle, targetPos );
                        // Event 20 carries six shorts, with the spawn point, angle, target and the
                        // id returned by SpawnProjectiles. Fractional parts are dropped by the
                        // cast.
                        SourceObject.NetworkObjectEvent( 20, new object[] { ( short )attackPos.X, ( short )attackPos.Y, ( short )angle, ( short )targetPos.X, ( short )targetPos.Y, ( short )id } );
                    }

                    num = Utils.RandomInt( 4, 6 );
                    for ( int i = 0; i < num; i++ )
                    {
                        Vector2f attackPos = Position + new Vector2f( Utils.RandomInt( 4, 60 ), Utils.RandomInt( -100, 10 ) );
                        Vector2f targetPos = new Vector2f( X + Utils.RandomInt( 150, 600 ), Y + Utils.RandomInt( -300, 175 ) );
                        float angle = ( ( Wizard )SourceObject ).RockThrower.CalculateAngle( attackPos, targetPos, ( Utils.RandomInt( 0, 1 ) == 1 ) );

                        var id = ( ( Wizard )SourceObject ).RockThrower.SpawnProjectiles( attackPos, angle, targetPos );
                        SourceObject.NetworkObjectEvent( 20, new object[] { ( short )attackPos.X, ( short )attackPos.Y, ( short )angle, ( short )targetPos.X, ( short )targetPos.Y, ( short )id } );
                    }
                }

                // Detaches the boulder after the blast, while the trail it added stays on its own
                // layer.
                Parent.RemoveChild( this, false, true );
            }
        }

        private void UpdateShadow()
        {
            Vector2f decalSize = ( Vector2f )Model.TransformedSize();
            // The shadow grows with height. For example, Model.Y = -500 gives 1.5, and any height
            // beyond 900 is capped at 1.9.
            float size = 1 + Math.Min( Math.Abs( Model.Y ) / 1000, 0.9f );

            // The shadow's height is 40% of its width, which gives a flattened ellipse.
            Shadow.Update( decalSize.X * size, ( decalSize.Y * 0.4f ) * size );
        }

        // Network control
        public override void PackUpdate( NetBuffer buffer )
        {
            base.PackUpdate( buffer );

            // Every field is sent as a short, truncated to a whole number within the short range.
            // UnpackUpdate must read them in exactly this order.
            buffer.Write( ( short )Position.X );
            buffer.Write( ( short )Position.Y );

            buffer.Write( ( short )Model.Y );

            buffer.Write( ( short )RotateSpeed );
            buffer.Write( ( short )Angle );
            buffer.Write( ( short )InitSpeed );
        }

        public override bool UnpackUpdate( NetBuffer buffer )
        {
            // Stops reading when the base class rejects the buffer, leaving this boulder's state
            // untouched.
            if ( !base.UnpackUpdate( buffer ) )
                return false;

            SetPosition( buffer.ReadInt16(), buffer.ReadInt16() );

            Model.Y = buffer.ReadInt16();

            RotateSpeed = buffer.ReadInt16();
            Angle = buffer.ReadInt16();
            InitSpeed = buffer.ReadInt16();
            // Velocity is not sent; it is rebuilt from the received angle and speed.
            Velocity = new Vector2f( ( float )Math.Cos( Angle ) * InitSpeed, ( float )Math.Sin( Angle ) * InitSpeed );

            return true;
        }
    }
}
