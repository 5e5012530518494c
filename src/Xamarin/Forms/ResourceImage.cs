/*
 * An Image control with a bindable Resource string; each change to it sets Source to an embedded
 * resource of that name.
 */
using System.Reflection;
using Xamarin.Forms;

namespace Xamarin.Forms
{
    public class ResourceImage : Image
    {
        /// <summary>
        /// A one-way bindable property whose change callback keeps Source in step with the resource
        /// name.
        /// </summary>
        public static readonly BindableProperty ResourceProperty =
         BindableProperty.Create("Resource", typeof(string), typeof(ResourceImage), default(string),
           BindingMode.OneWay, null, ResourceChanged);

        /// <summary>
        /// The resource is always loaded from the assembly that defines ResourceImage, not from the
        /// caller's assembly.
        /// </summary>
        private static void ResourceChanged(BindableObject bindable, object oldvalue, object newvalue)
        {

            ((Image)bindable).Source = ImageSource.FromResource((string)newvalue, Assembly.GetAssembly(typeof(ResourceImage)));
        }

        public string Resource
        {
            get { return (string)GetValue(ResourceProperty); }
            set { SetValue(ResourceProperty, value); }
        }
    }
}
