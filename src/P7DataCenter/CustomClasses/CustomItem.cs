namespace P7DataCenter.CustomClasses
{
    /// <summary>
    /// An item of a list: its value, what is shown, and a free tag.
    /// </summary>
    public class CustomItem
    {
        public string Value { get; set; }
        public string Display { get; set; }
        public string Tag { get; set; }

        public override string ToString()
        {
            return Display;
        }
    }

    /// <summary>
    /// A caption of the current language: its family, its code and its text.
    /// </summary>
    public class CaptionVM
    {
        public string Family { get; set; }
        public string Code { get; set; }
        public string Display { get; set; }
    }
}
