namespace eaSie.Interfaces
{
    /// <summary>
    ///     Marks a platform part that sends messages to the app through the MessagingCenter.
    /// </summary>
    public interface IMessageSender
    {
    }
}
