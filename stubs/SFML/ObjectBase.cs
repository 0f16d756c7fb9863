// Stand-in for SFML.Net's SFML.ObjectBase, written from the game's callers; the base of the classes
// that own a CSFML object (Texture, Sound, ...). CPointer is the native handle, IntPtr.Zero once disposed.
using System;
using System.Collections.Concurrent;

namespace SFML
{
    public abstract class ObjectBase : IDisposable
    {
        public IntPtr CPointer { get; protected set; }

        protected ObjectBase(IntPtr cPointer)
        {
            CPointer = cPointer;
        }

        // Objects the garbage collector finalizes are freed later on the window's thread (Display):
        // freeing GL objects and contexts on the finalizer thread crashed Mesa mid-frame. At exit no
        // frame comes, so they are freed here: sounds left open kept OpenAL's device and its mixer
        // thread running while the libraries were unloaded, and the process ended in a segfault.
        private static readonly ConcurrentQueue<ObjectBase> finalized = new ConcurrentQueue<ObjectBase>();

        ~ObjectBase()
        {
            if (CPointer != IntPtr.Zero)
                finalized.Enqueue(this);
            if (Environment.HasShutdownStarted)
                DestroyFinalized();
        }

        /// <summary>Frees the objects finalized since the last call; the window calls it once a frame.</summary>
        internal static void DestroyFinalized()
        {
            while (finalized.TryDequeue(out ObjectBase obj))
                obj.Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (CPointer != IntPtr.Zero)
            {
                Destroy(disposing);
                CPointer = IntPtr.Zero;
            }
        }

        /// <summary>Frees the native object behind CPointer.</summary>
        protected abstract void Destroy(bool disposing);
    }

    /// <summary>Raised when CSFML fails to create an object (file missing, bad data, ...).</summary>
    public class LoadingFailedException : Exception
    {
        public LoadingFailedException(string what) : base("Failed to load " + what)
        {
        }
    }
}
