namespace ZaltaZo
{
    /// <summary>
    /// A smaller Badge, in the alert colours unless the page sets others.
    /// </summary>
    public class BadgeSmall : Badge
    {
        public BadgeSmall() : base(16, 10)
        {
            SetDynamicResource(BackgroundColorProperty, "ColorNotAccept");
            SetDynamicResource(TextColorProperty, "InverseTextColor");
        }
    }
}
