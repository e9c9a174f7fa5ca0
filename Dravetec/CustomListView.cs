/*
 * Adds nothing to ListView; only its own type sets it apart.
 */
using Xamarin.Forms;

namespace Dravetec
{
    public class CustomListView : ListView
    {
        public CustomListView()
        {
        }
    }
}
