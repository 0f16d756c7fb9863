/*
 * Plays a main music file together with optional extra layers, each a DynamicMusic stored under a
 * key, with "main" holding the file given as the name. Start, Stop, Loop, Pitch, FadeSpeed and
 * volume changes are passed on to every layer. Update must run each frame. It advances Progress by
 * dt, updates each layer, starts layers scheduled by PlayTrackAtTime once Progress reaches their
 * time, and removes layers whose Sound has been dropped. Update shares the Tracks lock with the
 * methods that add layers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALBETRA.Misc;

namespace TALBETRA
{
    class LayeredMusic
    {

        public string Name = "";
        public Dictionary<string, DynamicMusic> Tracks = new Dictionary<string, DynamicMusic>();
        private List<string> TracksToRemove = new List<string>();

        bool _Loop = true;
        float _Pitch = 1;
        float _FadeSpeed = 0.6f;

        /// <summary>
        /// Sum of the dt values passed to Update, or the value given to SetTime; StartAtTime values
        /// are compared against it.
        /// </summary>
        public float Progress = 0;

        public LayeredMusic(string name, float volume = 1, float volumeTarget = 1, int startPos = 0, bool keepInMemory = true, params string[] tracks)
        {
            Name = name;

            Tracks.Add("main", new DynamicMusic(name, volume, volumeTarget, startPos, true, keepInMemory));

            // Extra layers are keyed by their file name and start silent with target 0; unless
            // their target is raised before an Update, DynamicMusic.Update stops them and they are
            // removed.
            for (int i = 0; i < tracks.Length; i++)
                Tracks.Add(tracks[i], new DynamicMusic(tracks[i], 0, 0, startPos, true, keepInMemory));
        }
        public LayeredMusic(LayeredMusic layeredMusic)
        {
            Name = layeredMusic.Name;

            // Only layers that still have a Sound are copied; each keeps its playing offset and
            // volumes, while this object's Loop, Pitch and FadeSpeed fields start at their
            // defaults.
            foreach (var track in layeredMusic.Tracks)
            {
                if (track.Value?.Track != null)
                    Tracks.Add(track.Key, new DynamicMusic(track.Value));
            }
        }

        public void Start()
        {
            foreach (var track in Tracks.ToList())
            {
                if (track.Value != null)
                    track.Value.Start();
            }
        }

        public void Stop()
        {
            foreach (var track in Tracks.ToList())
            {
                if (track.Value != null)
                    track.Value.Stop();
            }
            // Clearing after stopping leaves an empty object that Audio.PlayMusic treats as
            // nothing playing.
            Tracks.Clear();
            TracksToRemove.Clear();

            Name = "";
        }

        public bool Loop
        {
            get
            {
                return _Loop;
            }
            set
            {
                _Loop = value;
                foreach (var track in Tracks.ToList())
                {
                    if (track.Value != null) track.Value.Track.Loop = _Loop;
                }
            }
        }
        public float Pitch
        {
            get
            {
                return _Pitch;
            }
            set
            {
                _Pitch = value;
                foreach (var track in Tracks.ToList())
                {
                    if (track.Value != null) track.Value.Track.Pitch = _Pitch;
                }
            }
        }
        public float FadeSpeed
        {
            get
            {
                return _FadeSpeed;
            }
            set
            {
                _FadeSpeed = value;
                foreach (var track in Tracks.ToList())
                {
                    if (track.Value != null) track.Value.FadeSpeed = _FadeSpeed;
                }
            }
        }

        public void SetTime(int time)
        {
            // Progress takes the same value as the playing offset in milliseconds.
            Progress = time;
            foreach (var track in Tracks.ToList())
            {
                if (track.Value != null)
                    track.Value.Track.PlayingOffset = SFML.System.Time.FromMilliseconds(time);
            }
        }

        public void Update(float dt)
        {

            Progress += dt;

            // Locking Tracks keeps AddTrack and PlayTrackAtTime from adding layers while this pass
            // runs.
            lock (Tracks)
            {
                try
                {
                    foreach (var track in Tracks.ToList())
                    {
                        if (track.Value.Track == null)
                        {
                            TracksToRemove.Add(track.Key);
                        }
                        else
                        {
                            // Errors from one layer are ignored so the remaining layers still
                            // update.
                            try
                            {
                                track.Value.Update(dt);

                                // Example: a layer scheduled at 5 starts on the first Update where
                                // Progress reaches 5; resetting StartAtTime to 0 keeps it from
                                // starting again.
                                if (track.Value.StartAtTime != 0 && Progress >= track.Value.StartAtTime)
                                {
                                    track.Value.StartAtTime = 0;
                                    track.Value.Start();
                                    // StopMain makes main stop looping and fade to 0 at this
                                    // layer's fade speed, so main stops once silent and is then
                                    // removed.
                                    if (track.Value.StopMain)
                                    {
                                        Tracks["main"].Track.Loop = false;
                                        Tracks["main"].FadeSpeed = track.Value.FadeSpeed;
                                        Tracks["main"].VolumeTarget = 0;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    // TracksToRemove is cleared after the removal, so keys are not removed again
                    // on later frames.
                    for (int i = 0; i < TracksToRemove.Count; i++)
                        Tracks.Remove(TracksToRemove[i]);
                    TracksToRemove.Clear();
                }
                catch (Exception)
                {
                }
            }
        }

        public void UpdateVolume()
        {
            foreach (var track in Tracks.ToList())
            {
                if (track.Value != null) track.Value.UpdateVolume();
            }
        }

        public void SetAllVolumeTargets(float volume)
        {
            foreach (var track in Tracks.ToList())
            {
                if (track.Value != null)
                    track.Value.VolumeTarget = volume;
            }
        }

        public DynamicMusic AddTrack(string key, string fileName, float volume = 1, float volumeTarget = 1, int startPos = 0, bool loop = true)
        {
            // A taken key returns null and leaves the existing layer alone.
            if (Tracks.ContainsKey(key))
                return null;

            // Built outside the lock, which loads the file through the shared buffer cache.
            var track = new DynamicMusic(fileName, volume, volumeTarget, startPos, loop);

            lock (Tracks)
            {
                Tracks.Add(key, track);
            }

            return track;
        }
        public DynamicMusic AddTrackAndStart(string key, string fileName, float volume = 1, float volumeTarget = 1, int startPos = 0, bool loop = true)
        {
            if (Tracks.ContainsKey(key))
                return null;

            var track = AddTrack(key, fileName, volume, volumeTarget, startPos, loop);
            track.Start();

            return track;
        }
        public DynamicMusic PlayTrackAtTime(string key, string fileName, float time, bool fadeIn = true, float fadeInSpeed = 1, float volumeTarget = 1, bool stopMain = false)
        {
            // A taken key returns the existing layer instead of null, unlike AddTrack.
            if (Tracks.ContainsKey(key))
                return Tracks[key];

            // The new layer starts silent and fades to volumeTarget at fadeInSpeed once Update
            // starts it; a time of 0 is never started by Update.
            var track = new DynamicMusic(fileName, 0, volumeTarget);
            track.FadeSpeed = fadeInSpeed;
            track.StartAtTime = time;
            track.StopMain = stopMain;

            lock (Tracks)
            {
                // Checked again inside the lock, since the key may have been added while the file
                // was loading.
                if (Tracks.ContainsKey(key))
                    return Tracks[key];

                Tracks.Add(key, track);
            }

            return track;
        }
    }
}
