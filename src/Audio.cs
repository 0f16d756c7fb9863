/*
 * Plays sound effects and layered music through SFML, caching decoded sound buffers by file name
 * and scaling volume by category. GetSound and PlaySound build a Sound from a cached or freshly
 * loaded buffer. They set its volume from the category and master settings, then track it so
 * stopped sounds can be disposed later. Music uses three LayeredMusic slots: the current piece, a
 * fading copy of the previous one, and a piece queued to follow. Update must be called each frame
 * with the elapsed time to advance fades and hand over to the queued piece. All of this state is
 * static.
 */
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System;
using SFML.Audio;
using System.IO;
using TALBETRA.Misc;

using Sentry;
using System.Threading;

namespace TALBETRA
{
    class Audio
    {

        /// <summary>
        /// Prefix placed before every file name in GetSoundBuffer, RemoveSoundFromMemory and
        /// SoundIsInMemory, so cache keys include it.
        /// </summary>
        public static string FOLDER = "";

        /// <summary>
        /// Volume categories; GetVolume maps each to a setting, and only GENERAL, VOICE and WEAPON
        /// sounds take the global Pitch when created.
        /// </summary>
        public const int GENERAL = 0, MUSIC = 1, UI = 2, VOICE = 3, WEAPON = 4;

        /// <summary>
        /// Sound categories by what makes the sound.
        /// </summary>
        public static class SoundType
        {
            public const int Auto = GENERAL, Enemy = VOICE;
        }

        /// <summary>
        /// Used as max whenever a caller passes -1 to GetSound.
        /// </summary>
        public static int DEFAULT_MAX_SOUNDS = 20;

        /// <summary>
        /// SoundBuffers and SoundFileNames are parallel lists: the buffer at an index was loaded
        /// from the name at the same index, so both are added and removed together under the
        /// SoundFileNames lock.
        /// </summary>
        static List<SoundBuffer> SoundBuffers = new List<SoundBuffer>();
        static List<string> SoundFileNames = new List<string>();
        /// <summary>
        /// Every Sound created by GetSound; stopped ones are only disposed and dropped once the
        /// list holds more than 40.
        /// </summary>
        static List<Sound> PlayingSounds = new List<Sound>();

        /// <summary>
        /// Current piece; replaced by PlayMusic and cleared by StopMusic.
        /// </summary>
        static public LayeredMusic Music = null;
        /// <summary>
        /// Copy of the previous piece fading to silence; the next fade-out or StopMusic stops it at
        /// once.
        /// </summary>
        static public LayeredMusic MusicLast = null;
        /// <summary>
        /// Piece queued by PlayMusicNext, which Update starts when the current one ends or nears
        /// its end.
        /// </summary>
        static public LayeredMusic MusicPlayNext = null;
        /// <summary>
        /// Milliseconds before the end of the current main track at which Update switches to the
        /// queued piece; 0 waits for the main track to end.
        /// </summary>
        static public int MusicPlayNextOffset = 0;

        static public int _MasterVolume = 100;
        /// <summary>
        /// Percentage applied on top of every category volume. Setting it refreshes the three music
        /// slots at once, while sounds already playing keep the volume GetSound gave them.
        /// </summary>
        static public int MasterVolume
        {
            get
            {
                return _MasterVolume;
            }
            set
            {
                _MasterVolume = value;
                if (Music != null) Music.UpdateVolume();
                if (MusicLast != null) MusicLast.UpdateVolume();
                if (MusicPlayNext != null) MusicPlayNext.UpdateVolume();
            }
        }

        static public int GeneralVolume = 50, UIVolume = 100, VoiceVolume = 50, WeaponVolume = 100;
        static int _MusicVolume = 50;
        /// <summary>
        /// Setting it refreshes the three music slots the same way as MasterVolume.
        /// </summary>
        static public int MusicVolume
        {
            get
            {
                return _MusicVolume;
            }
            set
            {
                _MusicVolume = value;
                if (Music != null) Music.UpdateVolume();
                if (MusicLast != null) MusicLast.UpdateVolume();
                if (MusicPlayNext != null) MusicPlayNext.UpdateVolume();
            }
        }

        static public float _Pitch = 1;
        /// <summary>
        /// Setting it re-pitches every tracked sound, including UI and music sounds that GetSound
        /// created at pitch 1.
        /// </summary>
        static public float Pitch
        {
            get
            {
                return _Pitch;
            }
            set
            {
                _Pitch = value;
                foreach (var sound in PlayingSounds)
                    sound.Pitch = _Pitch;
            }
        }

        /// <summary>
        /// Volume and pitch multiply the values GetSound derived, so volume 0.5 on a sound given 40
        /// plays at 20; the returned Sound is already playing.
        /// </summary>
        public static Sound PlaySound(string fileName, int type = GENERAL, int max = -1, float volume = 1, float pitch = 1)
        {
            Sound sound = GetSound(fileName, type, max);

            if (volume != 1)
                sound.Volume *= volume;

            if (pitch != 1)
                sound.Pitch *= pitch;

            sound.Play();

            return sound;
        }

        // Gets a sound without PlaySound so it can be customised
        public static Sound GetSound(string fileName, int type = GENERAL, int max = -1)
        {
            if (max == -1)
                max = DEFAULT_MAX_SOUNDS;

            // Pruning keeps any sound still playing or paused, and a pruned Sound is disposed, so
            // keep no reference to a stopped Sound for later reuse.
            if (PlayingSounds.Count() > 40)
            {
                PlayingSounds.RemoveAll(s =>
                {
                    if (s.Status != SoundStatus.Stopped)
                        return false;
                    s.Dispose();
                    return true;
                });
            }

            // MUSIC type loads through the music asset stream; buffers come from the shared cache,
            // so many sounds can share one buffer.
            Sound sound = new Sound(GetSoundBuffer(fileName, type == MUSIC));
            PlayingSounds.Add(sound);

            // Category volume scaled by the master percentage: GeneralVolume 50 with MasterVolume
            // 80 gives (int)(50 * 0.8) = 40.
            sound.Volume = (int)(GetVolume(type) * ((float)MasterVolume / 100));

            if (type == GENERAL || type == VOICE || type == WEAPON)
                sound.Pitch = Pitch;
            else sound.Pitch = 1;
            return sound;
        }

        public static Sound PlayRandomSound(List<string> files, int type = GENERAL, float volume = 1, float pitch = 1, float minPitch = 1, float maxPitch = 1)
        {
            if (files.Count == 0)
                return null;
            // Assumes RandomInt includes both bounds, so any index from 0 to Count - 1 can be
            // picked.
            // A pitch range picks a random pitch in it, in steps of 0.01.
            if (minPitch != maxPitch)
                pitch *= Utils.RandomInt((int)(minPitch * 100), (int)(maxPitch * 100)) / 100f;
            return PlaySound(files[Utils.RandomInt(0, files.Count - 1)], type, -1, volume, pitch);
        }

        public static LayeredMusic PlayMusic(string fileName, int startPos = 0, bool fadeIn = true, bool fadePrevOut = true, float volume = 1, float fadeSpeed = 0.6f, bool keepInMemory = true)
        {

            // A piece whose tracks have all been removed counts as nothing playing, so it is
            // neither faded nor compared by name.
            if (Music != null && Music.Tracks.Count == 0)
                Music = null;
            if (Music != null)
            {
                // Asking for the piece already playing returns it unchanged; a startPos of -1
                // skips this check and restarts the same file, since -1 is turned into 0 below.
                if (Music.Name == fileName && startPos == 0)
                    return Music;

                if (fadePrevOut && Music?.Tracks != null && Music.Tracks.Count > 0)
                {
                    if (MusicLast != null) MusicLast.Stop();
                    // The copy resumes from the same playing offset, does not loop and fades every
                    // track to 0; once silent, its tracks stop themselves.
                    MusicLast = new LayeredMusic(Music);
                    MusicLast.Loop = false;
                    MusicLast.SetAllVolumeTargets(0);
                    MusicLast.Start();
                    MusicLast.FadeSpeed = fadeSpeed;
                }

                // The original is stopped right after copying, so only the copy is heard during
                // the crossfade.
                Music.Stop();
                Music = null;
            }
            // With fadeIn the new piece starts silent and rises to volume at fadeSpeed; otherwise
            // it starts at volume.
            Music = new LayeredMusic(fileName, (fadeIn) ? 0 : volume, volume, (startPos == -1) ? 0 : startPos, keepInMemory);
            Music.Start();
            Music.FadeSpeed = fadeSpeed;

            return Music;
        }
        public static LayeredMusic PlayMusic(LayeredMusic music, bool fadeIn = true, bool fadePrevOut = true, float fadeSpeed = 0.6f)
        {
            if (Music != null)
            {
                // On a name match the current piece is returned, and the passed piece is never
                // started.
                if (Music.Name == music.Name)
                    return Music;

                // Here the fading copy uses the default fade speed of 0.6, because neither copy
                // constructor carries FadeSpeed over.
                if (fadePrevOut)
                {
                    if (MusicLast != null) MusicLast.Stop();
                    MusicLast = new LayeredMusic(Music);
                    MusicLast.Loop = false;
                    MusicLast.SetAllVolumeTargets(0);
                    MusicLast.Start();
                }

                Music.Stop();
                Music = null;
            }
            // The passed piece is used as built, with its own volumes and fade speed.
            Music = music;
            Music.Start();

            return Music;
        }
        public static LayeredMusic PlayMusicNext(string fileName, int offset = 0, int startPos = 0, bool fadeIn = true, float volume = 1, bool keepInMemory = true)
        {
            // The queued piece is built now, so its buffer loads here, but only Update starts it.
            MusicPlayNext = new LayeredMusic(fileName, (fadeIn) ? 0 : volume, volume, startPos, keepInMemory);
            // Turning off looping lets the current main track end, which is what Update waits for
            // when the offset is 0.
            Music.Loop = false;
            MusicPlayNextOffset = offset;
            return MusicPlayNext;
        }

        public static int GetCurrentMusicID()
        {
            if (Music == null) return -1;
            return Assets.Music.IndexOf(Music.Name);
        }

        public static void StopMusic(bool fadeOut)
        {
            // Any earlier fade-out is cut off immediately, so at most one copy fades at a time.
            if (MusicLast != null)
            {
                MusicLast.Stop();
                MusicLast = null;
            }

            if (Music != null)
            {
                if (fadeOut)
                {
                    MusicLast = new LayeredMusic(Music);
                    MusicLast.Loop = false;
                    MusicLast.SetAllVolumeTargets(0);
                    MusicLast.Start();
                }

                Music.Stop();
                Music = null;
            }
        }

        public static void Update(float dt)
        {
            if (Music != null)
            {
                // Updating first lets a finished main track be dropped this frame, so the handoff
                // check below sees it.
                Music.Update(dt);
                if (MusicPlayNext != null)
                {
                    // The current piece has ended, so clearing Music makes PlayMusic start the
                    // queued piece with nothing to fade out.
                    if (Music.Tracks.Count == 0 || Music.Tracks["main"].Track == null)
                    {
                        Music = null;
                        PlayMusic(MusicPlayNext);
                        MusicPlayNext = null;
                    }
                    else if (Music.Tracks.Count != 0 && MusicPlayNextOffset != 0 && Music.Tracks["main"].Track.PlayingOffset.AsMilliseconds() >= Music.Tracks["main"].Track.SoundBuffer.Duration.AsMilliseconds() - MusicPlayNextOffset)
                    {
                        // Example: a 120000 ms main track with offset 2000 switches once the
                        // playing offset reaches 118000 ms, and PlayMusic fades the current piece
                        // out as the queued one starts.
                        PlayMusic(MusicPlayNext);
                        MusicPlayNext = null;
                    }
                }
            }

            // The fading copy keeps updating even when no current piece exists, so fades finish
            // during silence.
            if (MusicLast != null) MusicLast.Update(dt);
        }

        public static SoundBuffer GetSoundBuffer(string fileName, bool music = false, bool keepInMemory = true)
        {
            // The prefixed name is both the cache key and the path used when loading from file.
            fileName = FOLDER + fileName;
            int index = -1;
            // Lookups and insertions are locked because PreloadSoundBuffer calls this method from
            // other threads.
            lock (SoundFileNames)
                index = SoundFileNames.IndexOf(fileName);
            if (index >= 0)
            {
                return SoundBuffers[index];
            }

            if (Game.DEBUG_LAUNCH)
                Trace.WriteLine(" - " + fileName);

            SoundBuffer toAdd;

            try
            {
                if (Game.DEBUG_LAUNCH)
                    Trace.WriteLine(" -- Getting Stream");
                // The stream is fetched even when the buffer is then built from the file path
                // instead.
                MemoryStream MemStream = Assets.AssetStream(fileName, music ? Assets.ASSET_STREAMS.MUSIC : Assets.ASSET_STREAMS.SOUND);
                if (Game.DEBUG_LAUNCH)
                    Trace.WriteLine(" -- Creating SoundBuffer");

                toAdd = Assets.LoadFromDataStream ? new SoundBuffer(MemStream) : new SoundBuffer(fileName);
            }
            catch (Exception e)
            {
                // Load errors are logged and sent to Sentry, and null is returned without caching,
                // so a later call tries the load again.
                Trace.WriteLine($" -- {e.Source}\n    {e.Message}\n    {e.InnerException}\n    {e.StackTrace}");

                SentrySdk.CaptureException(e);

                return null;
            }


            if (Game.DEBUG_LAUNCH)
                Trace.WriteLine(" -- Created SoundBuffer");
            // With keepInMemory false the buffer is returned but not cached, so every such call
            // decodes the file again.
            if (keepInMemory)
            {
                lock (SoundFileNames)
                {
                    if (Game.DEBUG_LAUNCH)
                        Trace.WriteLine(" -- Added to SoundBuffer list");
                    SoundBuffers.Add(toAdd);
                    SoundFileNames.Add(fileName);
                }
            }
            if (Game.DEBUG_LAUNCH)
                Trace.WriteLine(" -- Loaded");
            return toAdd;
        }

        public static bool RemoveSoundFromMemory(string fileName)
        {
            fileName = FOLDER + fileName;
            // The entry named like the current music is kept; removing an entry only drops the
            // cache reference, and sounds already using that buffer still hold it.
            if (Music != null && Music.Name == fileName)
                return false;

            int index = -1;
            lock (SoundFileNames)
                index = SoundFileNames.IndexOf(fileName);
            if (index < 0) return false;
            lock (SoundFileNames)
            {
                SoundBuffers.RemoveAt(index);
                SoundFileNames.RemoveAt(index);
            }

            return true;
        }

        public static bool SoundIsInMemory(string fileName)
        {
            int index = -1;
            lock (SoundFileNames)
            {
                index = SoundFileNames.IndexOf(FOLDER + fileName);
            }

            return index != -1;
        }

        public static void PreloadSoundBuffer(string fileName, bool music = false)
        {
            // Loads on a new thread only to fill the cache; the returned buffer is discarded, and
            // failures are logged like any other load.
            var t = new Thread(() => GetSoundBuffer(fileName, music));
            t.Name = "PreloadSoundBuffer:" + fileName;
            t.Start();
        }
        public static int GetVolume(int type)
        {
            switch (type)
            {
                case MUSIC:
                    return MusicVolume;
                case GENERAL:
                    return GeneralVolume;
                case UI:
                    return UIVolume;
                case VOICE:
                    return VoiceVolume;
                case WEAPON:
                    // Weapon volume is a percentage of GeneralVolume: 50 general with 80 weapon
                    // gives (int)(50 * 0.8) = 40.
                    return (int)(GeneralVolume * ((float)WeaponVolume / 100));
                // Unknown categories fall back to GeneralVolume.
                default:
                    return GeneralVolume;
            }
        }

        public static int GetVolumeIncMaster(int type)
        {
            // Same formula GetSound uses when it sets a new sound's volume.
            return (int)(GetVolume(type) * ((float)MasterVolume / 100));
        }

        public static float VolumeScaleBasedOnPos(float x, Camera camera)
        {
            // The view centre is |camera.X| + Width / 2, and the scale falls linearly with
            // distance from it over Width - 120, floored at 0.02. Width 800, X 0: x 400 gives 1, x
            // 740 gives 1 - 340/680 = 0.5, and x 1100 gives 0.02.
            return Math.Max(1 - Math.Abs(Math.Abs(camera.X) + camera.Width / 2f - x) / (camera.Width - 120f), 0.02f);
        }
    }
}
