/*
 * Minimizes the window passed as the command parameter, for use from a WindowChrome caption
 * button.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

namespace EmbeddedUI.FlatWindow
{
    /// <summary>
    /// Window의 최소화 명령어
    /// </summary>
    public class WindowMinimizeCommand : ICommand
    {
        // 구현이 필수인 인터페이스 목록
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // A parameter that is null or not a Window is ignored, so the command does nothing.
            Window senderWindow = parameter as Window;
            if(senderWindow != null)
            {
                senderWindow.WindowState = WindowState.Minimized;
            }
        }
    }
}
