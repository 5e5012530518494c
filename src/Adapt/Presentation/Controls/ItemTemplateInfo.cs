/*
 * Pairs a data template with a type name and a sort property path, as plain settable values with
 * no logic.
 */
using Xamarin.Forms;

namespace Adapt.Presentation.Controls
{
    public class ItemTemplateInfo
    {
        public DataTemplate ItemTemplate { get; set; }
        public string TypeName { get; set; }
        public string SortPropertyPath { get; set; }
    }
}
