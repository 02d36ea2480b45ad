using System.Windows;

namespace BelsaRen.Utils
{
    public static class WindowsEx
    {
        /// <summary>
        /// 按住该元素可以拖动窗口
        /// </summary>
        public static void SetCaption(Window window, UIElement caption)
        {
            caption.MouseLeftButtonDown += (sender, e) => window.DragMove();
        }
    }
}
