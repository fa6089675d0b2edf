using System.Configuration;

namespace ZENLEREX.Win.Common
{
    /// <summary>
    /// 客户端的全局变量
    /// </summary>
    public class StaticVariable
    {
        /// <summary>
        /// 帮助文件（客户端设置 HelpNamespace）
        /// </summary>
        public static string HelpNamespace = ConfigurationManager.AppSettings["HelpNamespace"];
        /// <summary>
        /// 消息框标题
        /// </summary>
        public static string MessageBoxTitle = "系统提示";
        /// <summary>
        /// 服务：这里是 stubs/ 中的替身
        /// </summary>
        public static ZENLEREX.Stubs.ZENLEREXWebService sZENLEREXWebService = new ZENLEREX.Stubs.ZENLEREXWebService();
    }
}
