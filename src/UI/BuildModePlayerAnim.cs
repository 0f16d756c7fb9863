/*
 * Plays a short placing swing for a build-mode player: StartPlacingObject arms a 0.2 s countdown,
 * and each Update shortens it, swings the aim offset, places the object once near the end and
 * regrows the held object's scale.
 */
namespace TALBETRA.UI {
    class BuildModePlayerAnim {
        public Entities.Characters.Rupert Player;
        const float PlaceAnimTime = 0.2f;

        public bool PlacedObject = true;

        public float PlaceAnimProgress = 0;

        public int CurrentObj = 0;
        public int CurrentObjFrame = 1;

        public float CurrentObjScale = 1;

        public BuildModePlayerAnim(Entities.Characters.Rupert player) {
            Player = player;
        }

        public void Reset() {
            PlaceAnimProgress = 0;
            CurrentObjScale = 1;
        }

        public void Update(float dt) {

            if (CurrentObjScale != 1) CurrentObjScale = Utils.LinearInterpolate(CurrentObjScale, 1, 10 * dt, true, 0.005f);

            if (PlaceAnimProgress > 0) {
                PlaceAnimProgress -= dt;
                if (PlaceAnimProgress <= 0) PlaceAnimProgress = 0;

                float p = (PlaceAnimProgress / PlaceAnimTime);

                // p falls from 1 to 0, so this runs once, with 0.05 s left; the 0.001 scale is
                // then grown back toward 1 by the step at the top of Update.
                if (!PlacedObject && p <= 0.25f) {
                    PlacedObject = true;
                    Player.BuildMode?.PlaceObject();
                    CurrentObjScale = 0.001f;
                }

                // Aim goes from 0 to -25 while p drops to 0.65, holds between 0.65 and 0.5, then
                // rises to +25 at p = 0 (p = 0.25 gives 0).
                if (p > 0.65f) Player.AimAngleOffsetTarget = -25 * ((1 - p) / 0.35f);
                else if (p <= 0.5f) Player.AimAngleOffsetTarget = 50 * (((1 - p) - 0.5f) / 0.5f) - 25;

                Player.AimAngleOffset = Player.AimAngleOffsetTarget;
            }
        }

        public void StartPlacingObject(bool syncOverNetwork = true) {
            PlaceAnimProgress = PlaceAnimTime;
            PlacedObject = false;

            if (syncOverNetwork) Player.NetworkObjectEvent((int)Network.GameUpdateID.START_PLACING_OBJECT);
        }

        public void ChangedObj() {
            Player.NetworkObjectEvent((int)Network.GameUpdateID.BUILDMODE_CHANGE_OBJ, (byte)CurrentObj, (byte)CurrentObjFrame);
        }
    }
}
