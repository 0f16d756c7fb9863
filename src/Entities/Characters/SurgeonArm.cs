/*
 * Holds one surgeon arm's state: its current, target and default rotation, turn speed, reach, and
 * attack flag, timer and frame.
 */
using System;
using TALBETRA.Display;

namespace TALBETRA.Entities.Characters
{
    internal class SurgeonArm
    {
        public int No;
        public string Name;
        public float Rotation;
        public float Range;
        public float TargetRotation;
        public float DefaultRotation;
        public float RotateSpeed = 540f;
        public bool Attacking = false;
        public float AttackTimer = 0f;
        public int Frame = 1;

        public SurgeonArm(int no, string name, float rotation = 0f, float range = 0f)
        {
            No = no;
            Name = name;
            Rotation = rotation;
            Range = range;

            // Target and default both start equal to the initial rotation.
            TargetRotation = rotation;
            DefaultRotation = rotation;
            // The float divisor turns the random integer into hundredths, so 42 gives 0.42 rather
            // than the zero that integer division would give.
            AttackTimer = Utils.RandomInt(1, 75) / 100f;
        }
    }
}
