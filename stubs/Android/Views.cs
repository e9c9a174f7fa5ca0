// Stand-in for Mono.Android's Android.Graphics, Android.Views and Android.Widget: nothing is drawn here. Only the
// members that the renderers call, so that they compile against their stand-in bases.
namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb)
        {
            ToArgb = argb;
        }

        public int ToArgb { get; }

        // "#RRGGBB" or "#AARRGGBB", as Android parses it.
        public static Color ParseColor(string colorString)
        {
            // Any hex string is taken and only length 7 gets full alpha, so "#FFF" gives
            // 0x00000FFF; Android rejects "#FFF" and accepts names such as "red", which throws
            // FormatException here.
            var argb = System.Convert.ToUInt32(colorString.TrimStart('#'), 16);
            if (colorString.Length == 7)
                argb |= 0xFF000000;
            return new Color(unchecked((int)argb));
        }
    }

    public class Rect
    {
        public int Left, Top, Right, Bottom;
    }

    public class RectF
    {
        public RectF(Rect r)
        {
        }
    }

    public class Shader
    {
        public enum TileMode { Clamp = 0, Repeat = 1, Mirror = 2 }
    }

    public class LinearGradient : Shader
    {
        public LinearGradient(float x0, float y0, float x1, float y1, Color color0, Color color1, TileMode tile) { }
    }

    public class Paint
    {
        public bool Dither { get; set; }

        public Shader SetShader(Shader shader) => shader;
    }

    public class Canvas
    {
        public Rect ClipBounds { get; } = new Rect();

        public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint) { }
    }
}

namespace Android.Views
{
    public class View
    {
        public int Width { get; protected set; }

        public bool Pressed { get; set; }

        public void Invalidate() { }

        protected virtual void DispatchDraw(Graphics.Canvas canvas) { }

        protected virtual void OnDetachedFromWindow() { }

        public virtual bool DispatchTouchEvent(MotionEvent e) => false;
    }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2 }

    public class MotionEvent
    {
        public MotionEventActions ActionMasked { get; set; }

        public float X { get; set; }

        public float Y { get; set; }

        public float GetX() => X;

        public float GetY() => Y;
    }

    public class Window
    {
        public Graphics.Color StatusBarColor { get; private set; }

        public void SetStatusBarColor(Graphics.Color color) => StatusBarColor = color;
    }
}

namespace Android.Widget
{
    public class ListView : Views.View
    {
        // No rows are laid out here: no point is over one.
        public int PointToPosition(int x, int y) => -1;
    }
}
