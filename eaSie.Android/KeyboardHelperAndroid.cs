/*
 * Hides the soft keyboard by asking the Android input method manager to close it for the window
 * that holds focus in the main activity.
 */
using Android.Content;
using Android.Views.InputMethods;
using eaSie.Interfaces;

namespace eaSie.Droid
{
    /// <summary>
    /// This class hides the soft keyboard on android
    /// </summary>
    public class KeyboardHelperAndroid : IKeyboardHelper
    {
        public void HideKeyboard()
        {
            var inputMethodManager = (InputMethodManager)MainActivity.Instance.GetSystemService(Context.InputMethodService);
            // With no focused view there is no window token, and the call is skipped rather than
            // given null.
            var windowToken = MainActivity.Instance.CurrentFocus?.WindowToken;
            if (windowToken != null)
            {
                inputMethodManager.HideSoftInputFromWindow(windowToken, HideSoftInputFlags.None);
            }
        }
    }
}
