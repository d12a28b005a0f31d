using System.Windows;
using Microsoft.Deployment.WindowsInstaller;


namespace EmbeddedUI
{
    /// <summary>
    /// A wizard page shown in the installer window, supplying its own buttons and taking part in
    /// message handling and cancellation.
    /// </summary>
    public interface IWizardPage
    {
        // кнопки для формы
        FrameworkElement GetPageButtons();

        // обработк сообщений MSI
        MessageResult? ProcessMessage(InstallMessage messageType, Record messageRecord, MessageButtons buttons, MessageIcon icon, MessageDefaultButton defaultButton);

        // возможность остановить процесс
        bool? CanCancel();

    }
}
