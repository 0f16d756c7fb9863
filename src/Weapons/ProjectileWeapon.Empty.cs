using System.Timers;
using SFML;
using SFML.System;
using SFML.Graphics;
using SFML.Window;
using SFML.Audio;

namespace TALBETRA.Weapons
{
    internal partial class ProjectileWeapon : Weapon
    {
    }
}
