/*
 * Platform hook that hides the on-screen keyboard.
 */
namespace BelroFen.Platform
{
    public interface IMainActivity
    {
        void HideKeyboard();
    }
}
