/*
 * Plays one music file as an SFML Sound whose volume eases toward a target on each Update. The
 * effective volume is MusicVolume × Volume × MasterVolume / 100, so 50, 0.5 and 80 give 20. Stop
 * drops the Sound, after which the object does nothing.
 */
using SFML.Audio;
using SFML.System;

namespace TALBETRA
{
    class DynamicMusic
    {

        public string FileName = "";
        public Sound Track;
        public float Volume = 1;
        public float VolumeTarget = 1;
        public float FadeSpeed = 0.6f;

        /// <summary>
        /// Read by LayeredMusic.Update; a StartAtTime of 0 means no delayed start is pending.
        /// </summary>
        public float StartAtTime = 0;
        public bool StopMain = false;

        public DynamicMusic(string fileName, float volume = 1, float volumeTarget = 1, int startPos = 0, bool loop = true, bool keepInMemory = true)
        {
            FileName = fileName;
            Track = new Sound(Audio.GetSoundBuffer(fileName, true, keepInMemory));
            Track.Loop = loop;

            Volume = volume;
            VolumeTarget = volumeTarget;
            UpdateVolume();

            if (startPos != 0)
                Track.PlayingOffset = Time.FromMilliseconds(startPos);
        }
        public DynamicMusic(DynamicMusic music)
        {
            FileName = music.FileName;
            // The copy shares the source's buffer and resumes at its playing offset, but FadeSpeed
            // goes back to the default 0.6.
            Track = new Sound(music.Track);

            Volume = music.Volume;
            VolumeTarget = music.VolumeTarget;
            UpdateVolume();

            if (Track != null)
                Track.PlayingOffset = music.Track.PlayingOffset;
        }

        public void Start()
        {
            if (Track == null) return;
            Track.Play();
        }

        public void Stop()
        {
            if (Track == null) return;
            Track.Stop();
            Track = null;
            FileName = "";
        }

        public bool Loop
        {
            get
            {
                return Track != null && Track.Loop;
            }
            set
            {
                if (Track != null) Track.Loop = value;
            }
        }

        public void Update(float dt)
        {
            // A Sound whose native pointer is zero has been disposed and is skipped.
            if (Track == null || Track.CPointer == System.IntPtr.Zero) return;

            // A finished non-looping track, or one fully faded to 0, stops itself; LayeredMusic
            // then removes it on its next Update.
            if ((!Track.Loop && Track.Status == SoundStatus.Stopped) || (VolumeTarget == 0 && Volume == 0))
            {
                Stop();
            }
            else if (Track.Status == SoundStatus.Playing)
            {
                if (Volume != VolumeTarget)
                {
                    Volume = Utils.LinearInterpolate(Volume, VolumeTarget, FadeSpeed * dt, true, 0.0001f, true);
                    UpdateVolume();
                }
            }

        }

        public void UpdateVolume()
        {
            if (Track != null)
                Track.Volume = (int)(Audio.MusicVolume * Volume * ((float)Audio.MasterVolume / 100));
        }
    }
}
