namespace ZaltaZo
{
    /// <summary>
    /// View model of a page; the shell releases its messaging subscriptions when the page is
    /// popped.
    /// </summary>
    public interface IPageViewModel
    {
        /// <summary>Unsubscribes the page's messaging events.</summary>
        void UnsubcribedEvents();
    }
}
