/*
 * Translates between Windows Installer message enums and WPF message box enums, so installer
 * prompts can be shown as WPF-style dialogs and the answer passed back. WPF has only four button
 * sets, so Abort/Retry/Ignore is shown as Yes/No/Cancel and Retry/Cancel as OK/Cancel. The result
 * conversion that takes the source button set undoes this folding.
 */
namespace EmbeddedUI
{
    using System;
    using System.Windows;

    /// <summary>
    /// Defines a series of methods relative to messaging
    /// </summary>
    public class MessageTools
    {
        /// <summary>
        /// Convert a MSI.MessageIcon to a WPF.MessageBoxImage
        /// </summary>
        /// <param name="icon">The type of msi message icon</param>
        /// <returns>The WPF equivalent of the msi message icon</returns>
        public static MessageBoxImage Convert(Microsoft.Deployment.WindowsInstaller.MessageIcon icon)
        {
            // Any other icon, including none, gives MessageBoxImage.None, which FlatMessageBox
            // shows without changing the glyph.
            switch (icon)
            {
                case Microsoft.Deployment.WindowsInstaller.MessageIcon.Error:
                    return MessageBoxImage.Hand;
                case Microsoft.Deployment.WindowsInstaller.MessageIcon.Warning:
                    return MessageBoxImage.Exclamation;
                case Microsoft.Deployment.WindowsInstaller.MessageIcon.Question:
                    return MessageBoxImage.Question;
                case Microsoft.Deployment.WindowsInstaller.MessageIcon.Information:
                    return MessageBoxImage.Asterisk;
                default:
                    return MessageBoxImage.None;
            }
        }

        /// <summary>
        /// Convert a MSI.MessageButtons to a MessageBoxButton.
        /// </summary>
        /// <param name="button">The type of msi message button</param>
        /// <returns>The corresponding MessageBoxButton.</returns>
        public static MessageBoxButton Convert(Microsoft.Deployment.WindowsInstaller.MessageButtons button)
        {
            // Abort, Retry and Ignore fill the Yes, No and Cancel slots in that order, and Retry
            // and Cancel fill OK and Cancel. Unlisted sets fall back to a single OK.
            switch (button)
            {
                case Microsoft.Deployment.WindowsInstaller.MessageButtons.OK:
                    return MessageBoxButton.OK;
                case Microsoft.Deployment.WindowsInstaller.MessageButtons.OKCancel:
                    return MessageBoxButton.OKCancel;
                case Microsoft.Deployment.WindowsInstaller.MessageButtons.AbortRetryIgnore:
                // Both sets have three choices, so they share the three-button layout.
                case Microsoft.Deployment.WindowsInstaller.MessageButtons.YesNoCancel:
                    return MessageBoxButton.YesNoCancel;
                case Microsoft.Deployment.WindowsInstaller.MessageButtons.YesNo:
                    return MessageBoxButton.YesNo;
                case Microsoft.Deployment.WindowsInstaller.MessageButtons.RetryCancel:
                    return MessageBoxButton.OKCancel;
                default:
                    return MessageBoxButton.OK;
            }
        }

        /// <summary>
        /// Convert a MSI.MessageResult to a MessageBoxResult.
        /// </summary>
        /// <param name="result">The msi message result</param>
        /// <returns>The equivalent MessageBoxResult.</returns>
        private static MessageBoxResult Convert(Microsoft.Deployment.WindowsInstaller.MessageResult result)
        {
            // Uses the same slot order as the button mapping: Abort becomes Yes, Retry becomes No
            // and Ignore becomes Cancel. Retry always goes to No here, matching the
            // Abort/Retry/Ignore layout.
            switch (result)
            {
                case Microsoft.Deployment.WindowsInstaller.MessageResult.OK:
                    return MessageBoxResult.OK;
                case Microsoft.Deployment.WindowsInstaller.MessageResult.Cancel:
                    return MessageBoxResult.Cancel;
                case Microsoft.Deployment.WindowsInstaller.MessageResult.Abort:
                    return MessageBoxResult.Yes;
                case Microsoft.Deployment.WindowsInstaller.MessageResult.Retry:
                    return MessageBoxResult.No;
                case Microsoft.Deployment.WindowsInstaller.MessageResult.Ignore:
                    return MessageBoxResult.Cancel;
                case Microsoft.Deployment.WindowsInstaller.MessageResult.Yes:
                    return MessageBoxResult.Yes;
                case Microsoft.Deployment.WindowsInstaller.MessageResult.No:
                    return MessageBoxResult.No;
                default:
                    return MessageBoxResult.None;
            }
        }

        /// <summary>
        /// The source button set is needed because OK alone cannot tell a plain OK from Retry, nor
        /// Yes, No and Cancel from Abort, Retry and Ignore. None and any unlisted result give
        /// MessageResult.None.
        /// </summary>
        public static Microsoft.Deployment.WindowsInstaller.MessageResult Convert(MessageBoxResult result, Microsoft.Deployment.WindowsInstaller.MessageButtons source)
        {
            // For example, an Abort/Retry/Ignore prompt is shown as Yes/No/Cancel. Clicking No
            // gives MessageBoxResult.No, which with that source returns Retry, while the same No
            // from a Yes/No prompt returns No.
            switch (result)
            {
                case MessageBoxResult.OK:
                    if (source == Microsoft.Deployment.WindowsInstaller.MessageButtons.RetryCancel)
                        return Microsoft.Deployment.WindowsInstaller.MessageResult.Retry;
                    return Microsoft.Deployment.WindowsInstaller.MessageResult.OK;
                // For Retry/Cancel the Cancel button keeps its meaning, so Cancel maps straight
                // back to Cancel.
                case MessageBoxResult.Cancel:
                    if (source == Microsoft.Deployment.WindowsInstaller.MessageButtons.AbortRetryIgnore)
                        return Microsoft.Deployment.WindowsInstaller.MessageResult.Ignore;
                    return Microsoft.Deployment.WindowsInstaller.MessageResult.Cancel;
                case MessageBoxResult.Yes:
                    if (source == Microsoft.Deployment.WindowsInstaller.MessageButtons.AbortRetryIgnore)
                        return Microsoft.Deployment.WindowsInstaller.MessageResult.Abort;
                    return Microsoft.Deployment.WindowsInstaller.MessageResult.Yes;
                case MessageBoxResult.No:
                    if (source == Microsoft.Deployment.WindowsInstaller.MessageButtons.AbortRetryIgnore)
                        return Microsoft.Deployment.WindowsInstaller.MessageResult.Retry;
                    return Microsoft.Deployment.WindowsInstaller.MessageResult.No;
                default:
                    return Microsoft.Deployment.WindowsInstaller.MessageResult.None;
            }
        }
    }
}
