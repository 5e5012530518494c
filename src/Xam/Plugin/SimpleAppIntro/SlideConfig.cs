/*
 * Holds, read-only once constructed, everything one intro slide shows. SimpleAppIntro's slide view
 * reads every one of these properties when it gets the slide as its binding context.
 */
using Xamarin.Forms;

namespace Xam.Plugin.SimpleAppIntro
{
    /// <summary>
    /// What one intro slide shows: its title and description, their colours and fonts, and the
    /// image. Colours are names or hex strings.
    /// </summary>
    public class SlideConfig
    {
        /// <summary>
        /// The colour arguments are kept as strings and converted with ColorTypeConverter only when
        /// the slide is shown. image becomes the Image's Source, and the font sizes go straight to
        /// the labels' FontSize.
        /// </summary>
        public SlideConfig(string title, string description, string backgroundColor, string imageBackgroundColor,
            string titleColor, string descriptionColor, string image, FontAttributes titleFontAttributes,
            FontAttributes descriptionFontAttributes, double titleFontSize, double descriptionFontSize)
        {
            Title = title;
            Description = description;
            BackgroundColor = backgroundColor;
            ImageBackgroundColor = imageBackgroundColor;
            TitleColor = titleColor;
            DescriptionColor = descriptionColor;
            Image = image;
            TitleFontAttributes = titleFontAttributes;
            DescriptionFontAttributes = descriptionFontAttributes;
            TitleFontSize = titleFontSize;
            DescriptionFontSize = descriptionFontSize;
        }

        public string Title { get; }
        public string Description { get; }
        public string BackgroundColor { get; }
        public string ImageBackgroundColor { get; }
        public string TitleColor { get; }
        public string DescriptionColor { get; }
        public string Image { get; }
        public FontAttributes TitleFontAttributes { get; }
        public FontAttributes DescriptionFontAttributes { get; }
        public double TitleFontSize { get; }
        public double DescriptionFontSize { get; }
    }
}
