namespace Xam.Plugin.SimpleAppIntro
{
    /// <summary>
    /// An intro slide. ButtonSlide and SwitchSlide are the slides that SlideSelector gives their
    /// own templates.
    /// </summary>
    public class Slide
    {
        public Slide(SlideConfig config) => Config = config;

        public SlideConfig Config { get; }
    }

    public class ButtonSlide : Slide
    {
        public ButtonSlide(SlideConfig config) : base(config) { }
    }

    public class SwitchSlide : Slide
    {
        public SwitchSlide(SlideConfig config) : base(config) { }
    }
}
