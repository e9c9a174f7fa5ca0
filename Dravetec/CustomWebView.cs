/*
 * Adds nothing to WebView; only its own type sets it apart.
 */
using Xamarin.Forms;

namespace Dravetec
{
    public class CustomWebView : WebView
    {
        public CustomWebView()
        {
        }
    }
}
