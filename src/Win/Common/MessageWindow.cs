/*
 * Wraps MessageBox.Show: callers pass text, caption, buttons and icon and get back the button the
 * user pressed.
 */
using System.Windows.Forms;

namespace ZENLEREX.Win.Common
{
    /// <summary>
    /// 消息窗口
    /// </summary>
    public class MessageWindow
    {
        /// <summary>
        /// 向用户显示消息
        /// </summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }
}
