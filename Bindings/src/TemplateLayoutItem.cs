namespace Bindings
{
    /// <summary>
    /// One entry of the layout template list, with the images of its normal, pressed and hover
    /// states.
    /// </summary>
    public class TemplateLayoutItem
    {
        public string Name { get; set; }
        public string ImagePath { get; set; }
        public string PressedImagePath { get; set; }
        public string HoverImagePath { get; set; }
    }
}
