/*
 * Starts the client by showing the user-role form for the database named in the first command-line
 * argument, or an empty name.
 */
using System;
using System.Windows.Forms;

namespace ZENLEREX.Client.Gy
{
    /// <summary>
    /// 程序入口：打开“用户拥有角色”窗体，数据库名称取自命令行
    /// </summary>
    public class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Gy_UserRole form = new Gy_UserRole();
            form.DataBasesName = args.Length > 0 ? args[0] : "";
            Application.Run(form);
        }
    }
}
