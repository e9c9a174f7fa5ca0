/*
 * Draws a CustomButton on Android with a rounded horizontal gradient underneath the normal button
 * content. The two colours are copied from the element when the renderer attaches. They are copied
 * again whenever the element raises a ChangeColor property change, which also forces a redraw.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Dravetec;
using Dravetec.Droid;
using Android.Graphics;
using System;
using System.ComponentModel;

[assembly: ExportRenderer(typeof(CustomButton), typeof(CustomButtonRenderer))]
namespace Dravetec.Droid
{
    public class CustomButtonRenderer : ButtonRenderer
    {
        Xamarin.Forms.Color StartColor { get; set; }
        Xamarin.Forms.Color EndColor { get; set; }
        protected override void DispatchDraw(Canvas canvas)
        {
            // The gradient runs from x=0 to the view width along a horizontal line, so the colour
            // changes only from left to right; Mirror tiling reflects it beyond those bounds.
            var gradient = new LinearGradient(0, 0, Width, 0, StartColor.ToAndroid(), EndColor.ToAndroid(), Shader.TileMode.Mirror);
            var paint = new Paint
            {
                Dither = true,
            };
            paint.SetShader(gradient);
            // The rounded rectangle is painted before base.DispatchDraw so the button's own
            // content draws on top of it; 38 is the corner radius on both axes.
            canvas.DrawRoundRect(new RectF(canvas.ClipBounds), 38f, 38f, paint);
            base.DispatchDraw(canvas);          
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            // Returns early when the renderer is moving off an old element or has no element yet.
            if (e.OldElement != null || Element == null) {
                return;
            }

            try
            {
                var customButton = e.NewElement as CustomButton;
                StartColor = customButton.StartColor;
                EndColor = customButton.EndColor;
            }
            catch (Exception ex)
            {
                
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Only the custom ChangeColor notification reloads the colours; Invalidate then causes
            // DispatchDraw to repaint with them.
            if (e.PropertyName == "ChangeColor")
            {
                StartColor = ((CustomButton)Element).StartColor;
                EndColor = ((CustomButton)Element).EndColor;
                Invalidate();
            }
        }
    }
}
