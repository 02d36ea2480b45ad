using System.Windows;

namespace BelsaRen.Utils
{
    public static class MessageBoxEx
    {
        public static void Alert(Window owner, string text, string caption, MessageBoxImage icon, bool useOwner)
        {
            Show(owner, text, caption, MessageBoxButton.OK, icon, useOwner);
        }

        public static MessageBoxResult Confirm(Window owner, string text, string caption, MessageBoxImage icon, bool useOwner)
        {
            return Show(owner, text, caption, MessageBoxButton.YesNo, icon, useOwner);
        }

        /// <summary>
        /// 在窗口的 Dispatcher 上显示，工作线程也可以调用；useOwner 为 true 时对话框属于该窗口
        /// </summary>
        private static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage icon, bool useOwner)
        {
            return owner.Dispatcher.Invoke(() => useOwner
                ? MessageBox.Show(owner, text, caption, button, icon)
                : MessageBox.Show(text, caption, button, icon));
        }
    }
}
