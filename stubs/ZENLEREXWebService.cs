// Stand-in for the ZENLEREX server, which is another program and is not here. The client reaches it only
// through StaticVariable.sZENLEREXWebService.Execute; this class answers in-process, on one XML file per
// database (DataSet.ReadXml/WriteXml) with the tables User, Role and UserRole, in the folder that the
// setting "DataFolder" names.
using System;
using System.Configuration;
using System.Data;
using System.IO;

namespace ZENLEREX.Stubs
{
    /// <summary>
    /// 服务的替身：执行请求数据集所名的操作
    /// </summary>
    public class ZENLEREXWebService
    {
        /// <summary>
        /// 数据库文件所在的文件夹
        /// </summary>
        public string DataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["DataFolder"] ?? "Data");

        /// <summary>
        /// 执行操作，成功返回 true；失败返回 false，并在 receive 的 Exception 表中给出原因
        /// </summary>
        public bool Execute(DataSet send, ref DataSet receive)
        {
            receive = new DataSet();
            try
            {
                DataRow op = send.Tables["OperationData"].Rows[0];
                string file = Path.Combine(DataFolder, op["DataBasesName"] + ".xml");
                if (!File.Exists(file)) throw new Exception("数据库“" + op["DataBasesName"] + "”不存在！");
                DataSet db = new DataSet();
                db.ReadXml(file);
                switch (send.DataSetName)
                {
                    case "Gy_UserRole_AllProject":
                        string role = op["UserOrRole"].ToString() == "0" ? op["RoleCode"].ToString() : null;
                        receive.Tables.Add(Answer(db, "User", "UserCode", "UserName", "RoleCode", role));
                        break;
                    case "Gy_UserRole_UserTree":
                        receive.Tables.Add(Answer(db, "Role", "RoleCode", "RoleName", "UserCode", op["UserCode"].ToString()));
                        break;
                    case "Gy_UserRole_SavePrjRight":
                        DataTable links = db.Tables["UserRole"];
                        string key = op["UserOrRole"].ToString() == "1" ? "UserCode" : "RoleCode";
                        foreach (DataRow link in links.Select())
                            if (link[key].ToString() == op["Code"].ToString()) link.Delete();
                        foreach (DataRow row in send.Tables["TreeTable"].Rows)
                        {
                            DataRow link = links.NewRow();
                            link["UserCode"] = row["UserCode"];
                            link["RoleCode"] = row["RoleCode"];
                            links.Rows.Add(link);
                        }
                        db.WriteXml(file, XmlWriteMode.WriteSchema);
                        break;
                    default:
                        throw new Exception("未知的操作：" + send.DataSetName);
                }
                return true;
            }
            catch (Exception ex)
            {
                DataTable error = receive.Tables.Add("Exception");
                error.Columns.Add("Message");
                error.Rows.Add(ex.Message);
                return false;
            }
        }

        // Every row of the table, with Flag 1 where the link table pairs it with holder (null: none).
        private static DataTable Answer(DataSet db, string table, string code, string name, string holderField, string holder)
        {
            DataTable answer = new DataTable("BaseSetDataTable");
            answer.Columns.Add(code);
            answer.Columns.Add(name);
            answer.Columns.Add("Flag", typeof(int));
            foreach (DataRow row in db.Tables[table].Rows)
            {
                int flag = 0;
                foreach (DataRow link in db.Tables["UserRole"].Rows)
                    if (link[code].ToString() == row[code].ToString() && link[holderField].ToString() == holder) flag = 1;
                answer.Rows.Add(row[code], row[name], flag);
            }
            return answer;
        }
    }
}
