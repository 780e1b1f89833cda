/*
 * Wraps the WPF MessageBox behind a three-kind enum and turns the user's answer into a bool.
 */
using System.Windows;

namespace Chicklist
{
    /// <summary>
    /// 공용 메시지 창 (알림/경고/확인)
    /// </summary>
    public static class CustomMessageBox
    {
        public enum MessageBoxType { Info, Warning, Confirm }

        /// <summary>
        /// Only Confirm shows Yes/No, so only it returns false for any answer other than Yes. Info
        /// and Warning show a single OK button and return true when the result is OK.
        /// </summary>
        public static bool Show(string message, string title, MessageBoxType type)
        {
            return type switch
            {
                MessageBoxType.Confirm => MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes,
                MessageBoxType.Warning => MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Warning) == MessageBoxResult.OK,
                _ => MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Information) == MessageBoxResult.OK
            };
        }
    }
}
