// Stand-in for SFML.Net's SFML.ObjectBase, written from the game's callers; the base of the classes
// that own a CSFML object (Texture, Sound, ...). CPointer is the native handle, IntPtr.Zero once disposed.
using System;

namespace SFML
{
    public abstract class ObjectBase : IDisposable
    {
        public IntPtr CPointer { get; protected set; }

        protected ObjectBase(IntPtr cPointer)
        {
            CPointer = cPointer;
        }

        // Objects the finalizer gave up, freed by the window's thread
        private static readonly global::System.Collections.Concurrent.ConcurrentQueue<ObjectBase> finalized = new global::System.Collections.Concurrent.ConcurrentQueue<ObjectBase>();

        /// <summary>
        /// The finalizer thread does not free a native object itself: freeing a texture there while
        /// the window's thread draws crashes Mesa. The window frees it at its next Display.
        /// </summary>
        ~ObjectBase()
        {
            if (CPointer != IntPtr.Zero)
                finalized.Enqueue(this);
        }

        /// <summary>Frees the objects the finalizer handed over (called on the window's thread).</summary>
        internal static void DestroyFinalized()
        {
            ObjectBase obj;
            while (finalized.TryDequeue(out obj))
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
