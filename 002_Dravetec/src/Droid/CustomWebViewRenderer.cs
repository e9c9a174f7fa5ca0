using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Webkit;

namespace Dravetec.Droid
{
	public class CustomWebViewRenderer : WebViewRenderer
	{

	}
}
