/*
 * Empty message; SettingsWindowViewModel sends one after a successful password change.
 */
namespace Rentenia.Utility
{
    public class LogoutMessage
    {
        public LogoutMessage()
        {
        }
    }
}
