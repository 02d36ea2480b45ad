using System.Windows.Controls;

namespace BelsaRen.Controls
{
    /// <summary>
    /// 安装界面的轮播位置；安装程序没有附带轮播图，所以它什么也不显示
    /// </summary>
    public class RenleniaSlidePlayer : Control
    {
    }
}
