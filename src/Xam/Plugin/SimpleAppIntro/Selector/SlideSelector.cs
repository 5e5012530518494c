/*
 * Chooses a Xamarin.Forms data template for each intro slide item by its runtime type, and falls
 * back to a default template for any other item.
 */
using Xamarin.Forms;

namespace Xam.Plugin.SimpleAppIntro.Selector
{
    public class SlideSelector : DataTemplateSelector
    {
        public DataTemplate SlideTemplate { get; set; }
        public DataTemplate ButtonTemplate { get; set; }
        public DataTemplate SwitchTemplate { get; set; }
        public SlideSelector()
        {
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // ButtonSlide is tested before SwitchSlide; an item that is neither, including null,
            // gets SlideTemplate.
            if (item as ButtonSlide != null)
            {
                return ButtonTemplate;
            }
            if (item as SwitchSlide != null)
            {
                return SwitchTemplate;
            }
            return SlideTemplate;
        }
    }
}
