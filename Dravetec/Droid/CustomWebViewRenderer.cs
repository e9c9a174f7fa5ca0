/*
 * Declares a WebView renderer subclass that adds nothing to WebViewRenderer.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Dravetec.Droid
{
	public class CustomWebViewRenderer : WebViewRenderer
	{

	}
}
