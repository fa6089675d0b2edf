/*
 * Base form for input windows, which adds only a StateExplain property held in a private field,
 * with no other logic here.
 */
using System.Windows.Forms;

namespace ZENLEREX.Win.Frm
{
    /// <summary>
    /// 录入窗体的基类
    /// </summary>
    public class FrmBaseInput : Form
    {
        private bool _StateExplain;
        /// <summary>
        /// 是否显示状态说明
        /// </summary>
        public bool StateExplain
        {
            get
            {
                return _StateExplain;
            }
            set
            {
                _StateExplain = value;
            }
        }
    }
}
