// Stand-in for SFML.Net's SFML.Audio.Sound, SoundBuffer and SoundStatus, written from the
// game's callers; hands on to CSFML 2.5's sfSound/sfSoundBuffer (csfml-audio) through
// P/Invoke. Sound buffers read from streams (the game's zip entries) are passed to CSFML as memory.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using SFML.System;

namespace SFML.Audio
{
    public enum SoundStatus
    {
        Stopped,
        Paused,
        Playing
    }

    public class SoundBuffer : ObjectBase
    {
        public SoundBuffer(string filename) : base(sfSoundBuffer_createFromFile(filename))
        {
            if (CPointer == IntPtr.Zero)
                throw new LoadingFailedException("sound buffer from file " + filename);
        }

        /// <summary>
        /// This stub reads the whole stream into a byte array and loads it from memory. SFML.Net's
        /// Stream constructor instead reads through a stream adaptor.
        /// </summary>
        public SoundBuffer(Stream stream) : this(SFML.Graphics.StreamHelper.ReadAll(stream))
        {
        }

        private SoundBuffer(byte[] bytes) : base(sfSoundBuffer_createFromMemory(bytes, (UIntPtr)bytes.Length))
        {
            if (CPointer == IntPtr.Zero)
                throw new LoadingFailedException("sound buffer from memory");
        }

        public Time Duration
        {
            get { return Time.FromMicroseconds(sfSoundBuffer_getDuration(CPointer)); }
        }

        protected override void Destroy(bool disposing)
        {
            sfSoundBuffer_destroy(CPointer);
        }

        [DllImport("csfml-audio", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern IntPtr sfSoundBuffer_createFromFile(string filename);

        [DllImport("csfml-audio", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern IntPtr sfSoundBuffer_createFromMemory(byte[] data, UIntPtr sizeInBytes);

        [DllImport("csfml-audio", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfSoundBuffer_destroy(IntPtr soundBuffer);

        // sfTime is one 64-bit microsecond count, returned like a long.
        [DllImport("csfml-audio", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern long sfSoundBuffer_getDuration(IntPtr soundBuffer);

    }

    public class Sound : ObjectBase
    {
        private SoundBuffer buffer;

        public Sound(SoundBuffer buffer) : base(sfSound_create())
        {
            SoundBuffer = buffer;
        }

        /// <summary>A second sound over the same buffer, with the same settings (not the playing state).</summary>
        public Sound(Sound copy) : base(sfSound_copy(copy.CPointer))
        {
            buffer = copy.buffer;
        }

        public void Play()
        {
            sfSound_play(CPointer);
        }

        public void Stop()
        {
            sfSound_stop(CPointer);
        }

        public SoundBuffer SoundBuffer
        {
            get { return buffer; }
            set
            {
                buffer = value;
                sfSound_setBuffer(CPointer, value != null ? value.CPointer : IntPtr.Zero);
            }
        }

        public SoundStatus Status
        {
            get { return sfSound_getStatus(CPointer); }
        }

        public bool Loop
        {
            get { return sfSound_getLoop(CPointer); }
            set { sfSound_setLoop(CPointer, value); }
        }

        public float Pitch
        {
            get { return sfSound_getPitch(CPointer); }
            set { sfSound_setPitch(CPointer, value); }
        }

        /// <summary>0 to 100.</summary>
        public float Volume
        {
            get { return sfSound_getVolume(CPointer); }
            set { sfSound_setVolume(CPointer, value); }
        }

        public Time PlayingOffset
        {
            get { return Time.FromMicroseconds(sfSound_getPlayingOffset(CPointer)); }
            set { sfSound_setPlayingOffset(CPointer, value.AsMicroseconds()); }
        }

        protected override void Destroy(bool disposing)
        {
            sfSound_destroy(CPointer);
        }

        [DllImport("csfml-audio", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern IntPtr sfSound_create();

        [DllImport("csfml-audio", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern IntPtr sfSound_copy(IntPtr sound);

        [DllImport("csfml-audio", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfSound_destroy(IntPtr sound);

        [DllImport("csfml-audio", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfSound_play(IntPtr sound);

        [DllImport("csfml-audio", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfSound_stop(IntPtr sound);

        [DllImport("csfml-audio", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfSound_setBuffer(IntPtr sound, IntPtr buffer);

        [DllImport("csfml-audio", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern SoundStatus sfSound_getStatus(IntPtr sound);

        [DllImport("csfml-audio", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfSound_setLoop(IntPtr sound, bool loop);

        [DllImport("csfml-audio", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern bool sfSound_getLoop(IntPtr sound);

        [DllImport("csfml-audio", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfSound_setPitch(IntPtr sound, float pitch);

        [DllImport("csfml-audio", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern float sfSound_getPitch(IntPtr sound);

        [DllImport("csfml-audio", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfSound_setVolume(IntPtr sound, float volume);

        [DllImport("csfml-audio", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern float sfSound_getVolume(IntPtr sound);

        [DllImport("csfml-audio", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfSound_setPlayingOffset(IntPtr sound, long timeOffset);

        [DllImport("csfml-audio", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern long sfSound_getPlayingOffset(IntPtr sound);
    }
}
