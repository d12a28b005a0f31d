using System;
using System.Windows.Interop;
using System.Windows;

// 시스템 메뉴 접근에 관련한 클래스
namespace EmbeddedUI.FlatWindow
{
    /// <summary>
    /// 참조를 보면 winuser.h로 있다
    /// </summary>
    public static class SystemMenuManager
    {
        /// <summary>
        /// 원하는 좌표에 System Menu 구현
        /// </summary>
        /// <param name="targetWindow">Menu를 보여줄 창</param>
        /// <param name="menuLocation">대상 창의 Menu가 보일 위치</param>
        public static void ShowMenu(Window targetWindow, Point menuLocation)
        {
            if(targetWindow == null)
            {
                throw new ArgumentNullException("TargetWindow is null.");
            }           
            
            // 메뉴가 보일 좌표 변환
            int x;
            int y;
            try
            {
                // Rounds to the nearest integer with ties to even, e.g. 10.5 becomes 10 and 11.5
                // becomes 12. Out-of-range values fall back to 0,0. TrackPopupMenuEx takes screen
                // coordinates.
                x = Convert.ToInt32(menuLocation.X);
                y = Convert.ToInt32(menuLocation.Y);
            }
            catch (OverflowException)
            {
                x = 0;
                y = 0;
            }

            // 사용에 필요한 상수 
            uint WM_SYSCOMMAND = 0x112;
            // TPM_RETURNCMD makes TrackPopupMenuEx return the chosen item ID instead of sending it
            // to the window.
            uint TPM_RETURNCMD = 0x100;
            uint TPM_LEFTBUTTON = 0x0;

            // 대상 창에 대한 핸들 확보
            IntPtr targetHandle = new WindowInteropHelper(targetWindow).Handle;

            // 원본 시스템 메뉴에 대한 핸들 확보
            IntPtr originalSysMenu = NativeMethods.GetSystemMenu(targetHandle, false);

            // 왼쪽 버튼으로 선택하고 선택한 메뉴 아이템 ID를 반환
            uint flags = TPM_LEFTBUTTON | TPM_RETURNCMD;

            // 시스템 메뉴 표시하고 MenuItemID 받기
            int ret = NativeMethods.TrackPopupMenuEx(originalSysMenu, flags, x, y, targetHandle, IntPtr.Zero);
            // 0 means the menu was dismissed. Any other ID is posted as WM_SYSCOMMAND so the
            // window runs it as if picked from its own menu.
            if(ret == 0)
            {
                // 사용자가 메뉴를 선택하지 않으면 그대로 종료
                return;
            }
            // 사용자가 선택한 MenuItemID 메시지 전송
            NativeMethods.PostMessage(targetHandle, WM_SYSCOMMAND, new IntPtr(ret), IntPtr.Zero);
        }
    }
}
