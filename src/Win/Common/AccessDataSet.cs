using System.Data;

namespace ZENLEREX.Win.Common
{
    /// <summary>
    /// 与服务交换的数据集
    /// </summary>
    public class AccessDataSet
    {
        /// <summary>
        /// 创建发往服务的数据集，数据集名称即服务要执行的操作
        /// </summary>
        /// <param name="operation">操作名称</param>
        /// <returns></returns>
        public DataSet CreatInDataSet(string operation)
        {
            return new DataSet(operation);
        }
    }
}
