namespace TALBETRA
{
    // The parts of a zombie's body by index, as Zombie.DamageBodyPart takes them.
    static class BodyPartType
    {
        public const int Head = Entities.Characters.Zombie.HEAD;
        public const int Torso = Entities.Characters.Zombie.TORSO;
        public const int LeftArm = Entities.Characters.Zombie.ARMFRONT;
        public const int RightArm = Entities.Characters.Zombie.ARMBACK;
    }
}
