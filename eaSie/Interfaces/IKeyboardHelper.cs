namespace eaSie.Interfaces
{
    /// <summary>
    ///     The soft keyboard of the platform.
    /// </summary>
    public interface IKeyboardHelper
    {
        /// <summary>
        /// Hides the soft keyboard of the platform.
        /// </summary>
        void HideKeyboard();
    }
}
