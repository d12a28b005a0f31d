using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

namespace EmbeddedUI.FlatWindow
{
    /// <summary>
    /// WindowChrome CaptionItem에서 사용할 명령어로 창을 닫음
    /// </summary>
    public class WindowCloseCommand : ICommand
    {
        // 구현이 필수인 인터페이스 목록
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// 지정된 창을 종료
        /// </summary>
        /// <param name="parameter">종료할 창</param>
        public void Execute(object parameter)
        {
            // Only a Window passed as CommandParameter is closed and anything else is ignored.
            // Close still raises Closing, which can cancel it.
            Window senderWindow = parameter as Window;
            if(senderWindow != null)
            {
                senderWindow.Close();
            }
        }
    }
}
