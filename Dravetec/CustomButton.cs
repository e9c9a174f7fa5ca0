/*
 * A Button that carries a bindable Item and a start and end colour, announcing a colour change
 * under the property name "ChangeColor".
 */
using Xamarin.Forms;
using Dravetec.Models;

namespace Dravetec
{
    public class CustomButton : Button
    {
        public Color StartColor { set; get; }
        public Color EndColor { set; get; }
        /// <summary>
        /// Registered as "ItemData" with a null default and OneWay default binding; the ItemData
        /// wrapper reads and writes through it.
        /// </summary>
        public static readonly BindableProperty ItemDataProperty = BindableProperty.Create("ItemData", typeof(Item), typeof(CustomButton), null, BindingMode.OneWay);

        public Item ItemData
        {
            get { return (Item)GetValue(ItemDataProperty); }
            set { SetValue(ItemDataProperty, value); }
        }

        public void ChangeColor(Color startColor,Color endColor)
        {
            StartColor = startColor;
            EndColor = endColor;
            // Raised once after both colours are set; listeners must match this name, since no
            // change is raised for StartColor or EndColor.
            OnPropertyChanged("ChangeColor");
        }
    }
}
