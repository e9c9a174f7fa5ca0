/*
 * Replaces the renderer for every Forms ListView so that a touch is passed on only when the finger
 * lifts over the same row it went down on. It records the row under the Down event and consumes
 * Move events. On Up it either forwards the event or clears the pressed state.
 */
using System;

using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Dravetec.Droid;

[assembly: ExportRenderer (typeof (Xamarin.Forms.ListView), typeof (CustomListViewRenderer))]

namespace Dravetec.Droid
{
    public class CustomListViewRenderer : ListViewRenderer
    {
        private int _mPosition;
        public CustomListViewRenderer() { }
        public CustomListViewRenderer(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

        protected override void OnDetachedFromWindow()
        {
            if (Element == null)
                return;

            base.OnDetachedFromWindow();
        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            if (e.ActionMasked == MotionEventActions.Down)
            {
                // PointToPosition returns the adapter row under the touch point, which the Up
                // branch compares against.
                _mPosition = Control.PointToPosition((int)e.GetX(), (int)e.GetY());
                return base.DispatchTouchEvent(e);
            }
            else if (e.ActionMasked == MotionEventActions.Move)
            {
                // Returning true without calling base consumes the move, so base never sees move
                // events from here.
                return true;
            }
            else if (e.ActionMasked == MotionEventActions.Up)
            {
                if (Control.PointToPosition((int)e.GetX(), (int)e.GetY()) == _mPosition)
                {
                    return base.DispatchTouchEvent(e);
                }
                else
                {
                    // The finger lifted on a different row: the Up is withheld from base, and the
                    // pressed highlight is cleared and redrawn.
                    Pressed = false;
                    Invalidate();
                    return true;
                }
            }

            return base.DispatchTouchEvent(e);
        }
    }
}
