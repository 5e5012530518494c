/*
 * Shows a list of intro slides one at a time in a single ContentView, with a position label and
 * Skip, Next and Done buttons below it. The constructor builds the layout once and wires the
 * buttons. OnAppearing applies the text and colour properties and then shows the current slide.
 * ShowSlide swaps in a freshly made view for each slide and decides which buttons are visible, and
 * that view fills itself from the slide's SlideConfig when it receives the slide as its binding
 * context. Skip and Done only run the app's actions and do not close the page themselves.
 */
using System;
using System.Collections.Generic;
using Xam.Plugin.SimpleAppIntro.Selector;
using Xamarin.Forms;

namespace Xam.Plugin.SimpleAppIntro
{
    /// <summary>
    /// A page of intro slides shown one at a time, with the position, Skip, Next and, on the last
    /// slide, Done. Skip and Done call the actions the app sets; colours are names or hex strings.
    /// </summary>
    public class SimpleAppIntro : ContentPage
    {
        readonly List<object> slides;
        readonly SlideSelector slideSelector;
        readonly ContentView slideView = new ContentView { VerticalOptions = LayoutOptions.FillAndExpand };
        readonly Label positionLabel = new Label { HorizontalOptions = LayoutOptions.Center };
        readonly Button skipButton = new Button();
        readonly Button nextButton = new Button();
        readonly Button doneButton = new Button();
        /// <summary>
        /// Zero-based index of the slide on screen. It is kept across appearings, so the page shows
        /// the same slide again when it reappears.
        /// </summary>
        int position;

        public SimpleAppIntro(List<object> slides)
        {
            this.slides = slides;
            var slideTemplate = new DataTemplate(CreateSlideView);
            // All three templates are this one template, so every kind of slide is drawn by
            // CreateSlideView.
            slideSelector = new SlideSelector { SlideTemplate = slideTemplate, ButtonTemplate = slideTemplate, SwitchTemplate = slideTemplate };
            // Because of the ?., Skip and Done do nothing until the app sets OnSkipButtonClicked
            // or OnDoneButtonClicked.
            skipButton.Clicked += (sender, e) => OnSkipButtonClicked?.Invoke();
            // position is read at tap time, so each tap moves one slide on from the slide on
            // screen. Next is hidden on the last slide, so a tap cannot step past the end.
            nextButton.Clicked += (sender, e) => ShowSlide(position + 1);
            doneButton.Clicked += (sender, e) => OnDoneButtonClicked?.Invoke();
            Content = new StackLayout
            {
                Children = { slideView, positionLabel, new StackLayout { Orientation = StackOrientation.Horizontal, Children = { skipButton, nextButton, doneButton } } }
            };
        }

        public bool ShowPositionIndicator { get; set; }
        public bool ShowSkipButton { get; set; }
        public bool ShowNextButton { get; set; }
        public string DoneText { get; set; }
        public string NextText { get; set; }
        public string SkipText { get; set; }
        public string BarColor { get; set; }
        public string SkipButtonBackgroundColor { get; set; }
        public string DoneButtonBackgroundColor { get; set; }
        public string NextButtonBackgroundColor { get; set; }
        public string SkipButtonTextColor { get; set; }
        public string NextButtonTextColor { get; set; }
        public string DoneButtonTextColor { get; set; }
        public string SkipButtonImage { get; set; }
        public Action OnSkipButtonClicked { get; set; }
        public Action OnDoneButtonClicked { get; set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // These properties are read only here. Changes made while the page is on screen take
            // effect the next time it appears, so set them before the page is shown.
            StyleButton(skipButton, SkipText, SkipButtonBackgroundColor, SkipButtonTextColor);
            // The string is converted implicitly to an ImageSource.
            skipButton.ImageSource = SkipButtonImage;
            StyleButton(nextButton, NextText, NextButtonBackgroundColor, NextButtonTextColor);
            StyleButton(doneButton, DoneText, DoneButtonBackgroundColor, DoneButtonTextColor);
            positionLabel.TextColor = ToColor(BarColor);
            // On the first appearing this shows index 0, and ShowSlide does not check the index,
            // so slides must hold at least one item.
            ShowSlide(position);
        }

        void ShowSlide(int index)
        {
            position = index;
            var slide = slides[index];
            var view = (View)slideSelector.SelectTemplate(slide, this).CreateContent();
            view.BindingContext = slide;
            slideView.Content = view;
            // Example: with 5 slides, index 4 is the last, and the label reads "5 / 5". Index 0
            // reads "1 / 5".
            bool last = index == slides.Count - 1;
            positionLabel.Text = (index + 1) + " / " + slides.Count;
            positionLabel.IsVisible = ShowPositionIndicator;
            // Done shows only on the last slide, whatever the flags say, and Skip and Next are
            // hidden there even when their flags are set.
            skipButton.IsVisible = ShowSkipButton && !last;
            nextButton.IsVisible = ShowNextButton && !last;
            doneButton.IsVisible = last;
        }

        static View CreateSlideView()
        {
            var title = new Label { HorizontalTextAlignment = TextAlignment.Center };
            var description = new Label { HorizontalTextAlignment = TextAlignment.Center };
            var image = new Image { Aspect = Aspect.AspectFit };
            var view = new StackLayout { Children = { image, title, description } };
            // The template has no bindings. Instead, the views are filled when ShowSlide assigns
            // the slide as BindingContext. Slide subclasses match the "is Slide" test too.
            view.BindingContextChanged += (sender, e) =>
            {
                if (view.BindingContext is Slide slide)
                {
                    var config = slide.Config;
                    title.Text = config.Title;
                    description.Text = config.Description;
                    image.Source = config.Image;
                    view.BackgroundColor = ToColor(config.BackgroundColor);
                    image.BackgroundColor = ToColor(config.ImageBackgroundColor);
                    title.TextColor = ToColor(config.TitleColor);
                    title.FontAttributes = config.TitleFontAttributes;
                    title.FontSize = config.TitleFontSize;
                    description.TextColor = ToColor(config.DescriptionColor);
                    description.FontAttributes = config.DescriptionFontAttributes;
                    description.FontSize = config.DescriptionFontSize;
                }
            };
            return view;
        }

        static void StyleButton(Button button, string text, string backgroundColor, string textColor)
        {
            button.Text = text;
            button.BackgroundColor = ToColor(backgroundColor);
            button.TextColor = ToColor(textColor);
        }

        /// <summary>
        /// Accepts what the Xamarin.Forms colour converter accepts, such as a name like Red or a
        /// hex string like #FF0000.
        /// </summary>
        static Color ToColor(string value) => (Color)new ColorTypeConverter().ConvertFromInvariantString(value);
    }
}
