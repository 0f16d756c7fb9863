// Stand-in for SFML.Net's SFML.Window.Window (the event part), VideoMode, Styles and ContextSettings,
// written from the game's callers; hands on to CSFML 2.5 (csfml-window). RenderWindow derives from
// Window and supplies the native event polling. The event structs have the layout of CSFML's sfEvent.
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace SFML.Window
{
    [Flags]
    public enum Styles
    {
        None = 0,
        Titlebar = 1 << 0,
        Resize = 1 << 1,
        Close = 1 << 2,
        Fullscreen = 1 << 3,
        Default = Titlebar | Resize | Close
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct VideoMode
    {
        public uint Width;
        public uint Height;
        public uint BitsPerPixel;

        public VideoMode(uint width, uint height)
        {
            Width = width;
            Height = height;
            BitsPerPixel = 32;
        }

        public static VideoMode DesktopMode
        {
            get { return sfVideoMode_getDesktopMode(); }
        }
        [DllImport("csfml-window", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern VideoMode sfVideoMode_getDesktopMode();

    }

    /// <summary>Same layout as CSFML's sfContextSettings.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ContextSettings
    {
        [Flags]
        public enum Attribute : uint
        {
            Default = 0,
            Core = 1 << 0,
            Debug = 1 << 2
        }

        public uint DepthBits;
        public uint StencilBits;
        public uint AntialiasingLevel;
        public uint MajorVersion;
        public uint MinorVersion;
        public Attribute AttributeFlags;
        public bool SRgbCapable;

        public ContextSettings(uint depthBits, uint stencilBits, uint antialiasingLevel)
        {
            DepthBits = depthBits;
            StencilBits = stencilBits;
            AntialiasingLevel = antialiasingLevel;
            MajorVersion = 1;
            MinorVersion = 1;
            AttributeFlags = Attribute.Default;
            SRgbCapable = false;
        }
    }

    /// <summary>
    /// Ends at MouseMoved, while CSFML's sfEventType goes on with MouseEntered, MouseLeft and the
    /// joystick, touch and sensor types.
    /// </summary>
    public enum EventType
    {
        Closed,
        Resized,
        LostFocus,
        GainedFocus,
        TextEntered,
        KeyPressed,
        KeyReleased,
        MouseWheelMoved,
        MouseWheelScrolled,
        MouseButtonPressed,
        MouseButtonReleased,
        MouseMoved
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SizeEvent
    {
        public uint Width;
        public uint Height;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct KeyEvent
    {
        public Keyboard.Key Code;
        public int Alt;
        public int Control;
        public int Shift;
        public int System;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TextEvent
    {
        public uint Unicode;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MouseMoveEvent
    {
        public int X;
        public int Y;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MouseButtonEvent
    {
        public Mouse.Button Button;
        public int X;
        public int Y;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MouseWheelScrollEvent
    {
        public Mouse.Wheel Wheel;
        public float Delta;
        public int X;
        public int Y;
    }

    /// <summary>CSFML's sfEvent union: the type, then the data of that type.</summary>
    [StructLayout(LayoutKind.Explicit, Size = 32)]
    public struct Event
    {
        [FieldOffset(0)] public EventType Type;
        [FieldOffset(4)] public SizeEvent Size;
        [FieldOffset(4)] public KeyEvent Key;
        [FieldOffset(4)] public TextEvent Text;
        [FieldOffset(4)] public MouseMoveEvent MouseMove;
        [FieldOffset(4)] public MouseButtonEvent MouseButton;
        [FieldOffset(4)] public MouseWheelScrollEvent MouseWheelScroll;
    }

    public class SizeEventArgs : EventArgs
    {
        public uint Width;
        public uint Height;

        public SizeEventArgs(SizeEvent e)
        {
            Width = e.Width;
            Height = e.Height;
        }
    }

    public class KeyEventArgs : EventArgs
    {
        public Keyboard.Key Code;
        public bool Alt;
        public bool Control;
        public bool Shift;
        public bool System;

        public KeyEventArgs(KeyEvent e)
        {
            Code = e.Code;
            Alt = e.Alt != 0;
            Control = e.Control != 0;
            Shift = e.Shift != 0;
            System = e.System != 0;
        }
    }

    public class TextEventArgs : EventArgs
    {
        /// <summary>The typed character (two chars for code points outside the BMP).</summary>
        public string Unicode;

        public TextEventArgs(TextEvent e)
        {
            Unicode = char.ConvertFromUtf32((int)e.Unicode);
        }
    }

    public class MouseMoveEventArgs : EventArgs
    {
        public int X;
        public int Y;

        public MouseMoveEventArgs(MouseMoveEvent e)
        {
            X = e.X;
            Y = e.Y;
        }
    }

    public class MouseButtonEventArgs : EventArgs
    {
        public Mouse.Button Button;
        public int X;
        public int Y;

        public MouseButtonEventArgs(MouseButtonEvent e)
        {
            Button = e.Button;
            X = e.X;
            Y = e.Y;
        }
    }

    public class MouseWheelScrollEventArgs : EventArgs
    {
        public Mouse.Wheel Wheel;
        public float Delta;
        public int X;
        public int Y;

        public MouseWheelScrollEventArgs(MouseWheelScrollEvent e)
        {
            Wheel = e.Wheel;
            Delta = e.Delta;
            X = e.X;
            Y = e.Y;
        }
    }

    /// <summary>The window events; RenderWindow supplies the native polling.</summary>
    public abstract class Window : ObjectBase
    {
        /// <summary>
        /// Only wraps a pointer it is given; SFML.Net's Window is not abstract, opens a window
        /// itself from a video mode and title, and has members such as IsOpen, Display and Close
        /// that this class lacks.
        /// </summary>
        protected Window(IntPtr cPointer) : base(cPointer)
        {
        }

        public event EventHandler Closed;
        public event EventHandler<SizeEventArgs> Resized;
        public event EventHandler LostFocus;
        public event EventHandler GainedFocus;
        public event EventHandler<TextEventArgs> TextEntered;
        public event EventHandler<KeyEventArgs> KeyPressed;
        public event EventHandler<KeyEventArgs> KeyReleased;
        public event EventHandler<MouseWheelScrollEventArgs> MouseWheelScrolled;
        public event EventHandler<MouseButtonEventArgs> MouseButtonPressed;
        public event EventHandler<MouseButtonEventArgs> MouseButtonReleased;
        public event EventHandler<MouseMoveEventArgs> MouseMoved;

        protected abstract bool PollEvent(out Event eventToFill);

        /// <summary>Raises the matching event for every event waiting in the window's queue.</summary>
        public void DispatchEvents()
        {
            Event e;
            while (PollEvent(out e))
                CallEventHandler(e);
        }

        private void CallEventHandler(Event e)
        {
            // MouseWheelMoved, and any type value past MouseMoved, match no case and are dropped
            // without raising anything, whereas SFML.Net also raises MouseWheelMoved,
            // MouseEntered, MouseLeft and the joystick, touch and sensor events.
            switch (e.Type)
            {
                case EventType.Closed:
                    Closed?.Invoke(this, EventArgs.Empty);
                    break;
                case EventType.Resized:
                    Resized?.Invoke(this, new SizeEventArgs(e.Size));
                    break;
                case EventType.LostFocus:
                    LostFocus?.Invoke(this, EventArgs.Empty);
                    break;
                case EventType.GainedFocus:
                    GainedFocus?.Invoke(this, EventArgs.Empty);
                    break;
                case EventType.TextEntered:
                    TextEntered?.Invoke(this, new TextEventArgs(e.Text));
                    break;
                case EventType.KeyPressed:
                    KeyPressed?.Invoke(this, new KeyEventArgs(e.Key));
                    break;
                case EventType.KeyReleased:
                    KeyReleased?.Invoke(this, new KeyEventArgs(e.Key));
                    break;
                case EventType.MouseWheelScrolled:
                    MouseWheelScrolled?.Invoke(this, new MouseWheelScrollEventArgs(e.MouseWheelScroll));
                    break;
                case EventType.MouseButtonPressed:
                    MouseButtonPressed?.Invoke(this, new MouseButtonEventArgs(e.MouseButton));
                    break;
                case EventType.MouseButtonReleased:
                    MouseButtonReleased?.Invoke(this, new MouseButtonEventArgs(e.MouseButton));
                    break;
                case EventType.MouseMoved:
                    MouseMoved?.Invoke(this, new MouseMoveEventArgs(e.MouseMove));
                    break;
            }
        }
    }
}
