/*
 * A BoxView subtype that adds no members of its own.
 */
using Xamarin.Forms;

namespace Dravetec
{
    public class RoundedBox : BoxView
    {
    }
}
