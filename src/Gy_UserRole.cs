/*
 * Edits which roles each user holds, working in either direction with a user tree on the left and
 * a role tree on the right. With the role option checked, selecting a user fetches every role with
 * a Flag, and the role tree's checkboxes show those Flags; with the user option checked, selecting
 * a role fetches users and sets the user tree's checkboxes instead. The first load builds both
 * trees from server results, and after that SelectUser and SelectRole are 1, so later queries only
 * reset check states on nodes already present. Saving gathers the checked leaf nodes of the tree
 * that has checkboxes, pairs each with the code selected in the other tree, and sends them to the
 * web service. Typing in the filter box rebuilds the user tree from a cached copy of the last user
 * query.
 */
#region 引入命名空间
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using ZENLEREX.Win.Common;
using ZENLEREX.Win.Frm;
#endregion

namespace ZENLEREX.Client.Gy
{
    /// <summary>
    /// 赋予用户权限
    /// </summary>
    public class Gy_UserRole : ZENLEREX.Win.Frm.FrmBaseInput
    {
        #region 界面控件

        private System.Windows.Forms.Panel panel1;
        public System.Windows.Forms.ToolBar toolBarBase;
        public System.Windows.Forms.ImageList imageListBase;
        private System.Windows.Forms.ToolBarButton toolBarButton1;
        private System.Windows.Forms.ToolBarButton ExitButton;
        private System.Windows.Forms.ToolBarButton SaveButton;
        private System.Windows.Forms.TreeView tvFunction;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.TreeView tvUser;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.ImageList UserImageList;
        private System.Windows.Forms.ToolBarButton SelectButton;
        private System.Windows.Forms.ToolBarButton CopyButton;
        private System.Windows.Forms.ToolBarButton QueryButton;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.RadioButton ButUser;
        private System.Windows.Forms.RadioButton ButRole;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.HelpProvider helpProviderBase; //系统的帮助控件
        /// <summary>
        /// Cached copy of the last user list fetched from the server, plus a NameToChar column; the
        /// filter path in QueryAllUserOperation searches this table instead of calling the server,
        /// so it only holds users from the most recent fetch.
        /// </summary>
        private DataTable Dt_UserRoleData;
        private System.Windows.Forms.TextBox txtUser;
        private System.ComponentModel.IContainer components = null;
        private string MenuListCodeScheme = "";
        private System.Data.DataTable StaticFunctionTable = null;
        /// <summary>
        /// tvFunction_AfterCheck sets it on any check change in the role tree, including checks the
        /// code itself sets while loading, which is why the load, selection and save paths put it
        /// back to 0.
        /// </summary>
        private int SelectChanged = 0; //权限改变(1:有)

        /// <summary>
        /// When 1, the next QueryAllUserOperation call filters the cached Dt_UserRoleData instead
        /// of querying the server and then puts the flag back to 0; only txtUser_TextChanged sets
        /// it.
        /// </summary>
        private int UserRoleChange = 0; //用户角色(1:有)

        /// <summary>
        /// Stays 0 until the form has loaded: while it is 0 the user query rebuilds tvUser, and
        /// afterwards it only updates the check state of the nodes already there.
        /// </summary>
        private int SelectUser  = 0;//查询指定用户(1:是)
        /// <summary>
        /// The same switch for the role tree in QueryOperation: 0 rebuilds tvFunction with
        /// AddTreeNode, and 1 only updates check states through RoleTreeCallRecursive.
        /// </summary>
        private int SelectRole = 0;//查询指定角色(1:是)

        #endregion

        #region 构造、析构函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public Gy_UserRole()
        {
            // 该调用是 Windows.Forms 窗体设计器所必需的。            
            InitializeComponent();

        }
        /// <summary>
        /// 屏蔽函数
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // 清理所有正在使用的资源。
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region 属性

        /// <summary>
        /// Backing field for DataBasesName, which every request to the web service carries in its
        /// DataBasesName column.
        /// </summary>
        private string _DataBasesName;
        /// <summary>
        /// 数据库名称
        /// </summary>
        public string DataBasesName
        {
            get
            {
                return _DataBasesName;
            }
            set
            {
                _DataBasesName = value;
            }
        }

        #endregion

        #region 方法

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Gy_UserRole));
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.ButRole = new System.Windows.Forms.RadioButton();
            this.ButUser = new System.Windows.Forms.RadioButton();
            this.toolBarBase = new System.Windows.Forms.ToolBar();
            this.SaveButton = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
            this.CopyButton = new System.Windows.Forms.ToolBarButton();
            this.SelectButton = new System.Windows.Forms.ToolBarButton();
            this.QueryButton = new System.Windows.Forms.ToolBarButton();
            this.ExitButton = new System.Windows.Forms.ToolBarButton();
            this.imageListBase = new System.Windows.Forms.ImageList(this.components);
            this.tvFunction = new System.Windows.Forms.TreeView();
            this.panel2 = new System.Windows.Forms.Panel();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.tvUser = new System.Windows.Forms.TreeView();
            this.UserImageList = new System.Windows.Forms.ImageList(this.components);
            this.helpProviderBase = new System.Windows.Forms.HelpProvider();
            this.label1 = new System.Windows.Forms.Label();
            this.txtUser = new System.Windows.Forms.TextBox();
            this.panel1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel1.BackgroundImage")));
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Controls.Add(this.toolBarBase);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(912, 104);
            this.panel1.TabIndex = 13;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.txtUser);
            this.panel3.Controls.Add(this.label1);
            this.panel3.Controls.Add(this.ButRole);
            this.panel3.Controls.Add(this.ButUser);
            this.panel3.Location = new System.Drawing.Point(0, 42);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(1300, 70);
            this.panel3.TabIndex = 14;
            // 
            // ButRole
            // 
            this.ButRole.Checked = true;
            this.ButRole.Location = new System.Drawing.Point(208, 8);
            this.ButRole.Name = "ButRole";
            this.ButRole.Size = new System.Drawing.Size(48, 24);
            this.ButRole.TabIndex = 1;
            this.ButRole.TabStop = true;
            this.ButRole.Text = "角色";
            this.ButRole.CheckedChanged += new System.EventHandler(this.ButRole_CheckedChanged);
            // 
            // ButUser
            // 
            this.ButUser.Location = new System.Drawing.Point(8, 8);
            this.ButUser.Name = "ButUser";
            this.ButUser.Size = new System.Drawing.Size(48, 24);
            this.ButUser.TabIndex = 0;
            this.ButUser.Text = "用户";
            // 
            // toolBarBase
            // 
            this.toolBarBase.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.toolBarBase.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.toolBarBase.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.SaveButton,
            this.toolBarButton1,
            this.CopyButton,
            this.SelectButton,
            this.QueryButton,
            this.ExitButton});
            this.toolBarBase.ButtonSize = new System.Drawing.Size(37, 39);
            this.toolBarBase.Divider = false;
            this.toolBarBase.Dock = System.Windows.Forms.DockStyle.None;
            this.toolBarBase.DropDownArrows = true;
            this.toolBarBase.ImageList = this.imageListBase;
            this.toolBarBase.Location = new System.Drawing.Point(10, 1);
            this.toolBarBase.Name = "toolBarBase";
            this.toolBarBase.ShowToolTips = true;
            this.toolBarBase.Size = new System.Drawing.Size(913, 43);
            this.toolBarBase.TabIndex = 13;
            this.toolBarBase.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBarBase_ButtonClick);
            // 
            // SaveButton
            // 
            this.SaveButton.ImageIndex = 13;
            this.SaveButton.Tag = "SaveButton";
            this.SaveButton.Text = "保存";
            // 
            // toolBarButton1
            // 
            this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // CopyButton
            // 
            this.CopyButton.ImageIndex = 16;
            this.CopyButton.Tag = "CopyButton";
            this.CopyButton.Text = "复制";
            this.CopyButton.Visible = false;
            // 
            // SelectButton
            // 
            this.SelectButton.ImageIndex = 11;
            this.SelectButton.Tag = "SelectButton";
            this.SelectButton.Text = "定位";
            this.SelectButton.Visible = false;
            // 
            // QueryButton
            // 
            this.QueryButton.ImageIndex = 11;
            this.QueryButton.Tag = "QueryButton";
            this.QueryButton.Text = "查询";
            this.QueryButton.Visible = false;
            // 
            // ExitButton
            // 
            this.ExitButton.ImageIndex = 10;
            this.ExitButton.Tag = "ExitButton";
            this.ExitButton.Text = "退出";
            // 
            // imageListBase
            // 
            this.imageListBase.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageListBase.ImageSize = new System.Drawing.Size(20, 20);
            this.imageListBase.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListBase.ImageStream")));
            this.imageListBase.TransparentColor = System.Drawing.Color.FromArgb(((System.Byte)(213)), ((System.Byte)(221)), ((System.Byte)(231)));
            // 
            // tvFunction
            // 
            this.tvFunction.CheckBoxes = true;
            this.tvFunction.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvFunction.HideSelection = false;
            this.tvFunction.ImageIndex = -1;
            this.tvFunction.Indent = 19;
            this.tvFunction.ItemHeight = 16;
            this.tvFunction.Location = new System.Drawing.Point(204, 0);
            this.tvFunction.Name = "tvFunction";
            this.tvFunction.SelectedImageIndex = -1;
            this.tvFunction.Size = new System.Drawing.Size(708, 454);
            this.tvFunction.TabIndex = 28;
            this.tvFunction.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tvFunction_AfterCheck);
            this.tvFunction.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvFunction_AfterSelect);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.tvFunction);
            this.panel2.Controls.Add(this.splitter1);
            this.panel2.Controls.Add(this.tvUser);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 104);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(912, 454);
            this.panel2.TabIndex = 29;
            // 
            // splitter1
            // 
            this.splitter1.Location = new System.Drawing.Point(200, 0);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(4, 454);
            this.splitter1.TabIndex = 30;
            this.splitter1.TabStop = false;
            // 
            // tvUser
            // 
            this.tvUser.Dock = System.Windows.Forms.DockStyle.Left;
            this.tvUser.HideSelection = false;
            this.tvUser.ImageList = this.UserImageList;
            this.tvUser.Location = new System.Drawing.Point(0, 0);
            this.tvUser.Name = "tvUser";
            this.tvUser.Size = new System.Drawing.Size(200, 454);
            this.tvUser.TabIndex = 29;
            this.tvUser.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvUser_AfterSelect);
            // 
            // UserImageList
            // 
            this.UserImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.UserImageList.ImageSize = new System.Drawing.Size(16, 16);
            this.UserImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("UserImageList.ImageStream")));
            this.UserImageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 38);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(64, 16);
            this.label1.TabIndex = 2;
            this.label1.Text = "过滤条件:";
            // 
            // txtUser
            // 
            this.txtUser.Location = new System.Drawing.Point(64, 34);
            this.txtUser.Name = "txtUser";
            this.txtUser.Size = new System.Drawing.Size(136, 21);
            this.txtUser.TabIndex = 3;
            this.txtUser.Text = "";
            this.txtUser.TextChanged += new System.EventHandler(this.txtUser_TextChanged);
            // 
            // Gy_UserRole
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(234)), ((System.Byte)(236)), ((System.Byte)(243)));
            this.ClientSize = new System.Drawing.Size(912, 558);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.helpProviderBase.SetHelpKeyword(this, "");
            this.helpProviderBase.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.Topic);
            this.Name = "Gy_UserRole";
            this.helpProviderBase.SetShowHelp(this, true);
            this.StateExplain = false;
            this.Text = "用户拥有角色";
            this.Load += new System.EventHandler(this.RightSetting_Load);
            this.panel1.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #region 窗体控制
        /// <summary>
        /// 权限窗体初始化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RightSetting_Load(object sender, System.EventArgs e)
        {
            // Builds the user tree. In role mode AddUserTreeNode selects its root, which fires
            // tvUser_AfterSelect and so builds the role tree while SelectRole is still 0.
            QueryAllUserOperation(tvUser);
            if (tvUser.Nodes.Count > 0)
            {
                tvUser.SelectedNode = tvUser.Nodes[0];
                // Loading sets node check states, which raises AfterCheck and sets the flag, so it
                // is cleared here to mark the loaded state as unchanged.
                SelectChanged = 0;
            }
            // 显示帮助按钮内容
            this.helpProviderBase.HelpNamespace = StaticVariable.HelpNamespace;
            this.helpProviderBase.SetHelpKeyword(this, "用户权限管理");
            // From here on, queries refresh check marks on the existing trees instead of
            // rebuilding them, so node selection and expansion survive later selections.
            SelectUser=1;
            SelectRole=1;
         
        }
        /// <summary>
        /// ToolBar分离按钮样式,按钮控制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolBarBase_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
        {
            // The separator button has no Tag, so clicking it does nothing.
            if (e.Button.Tag == null) return;
            switch (e.Button.Tag.ToString())
            {
                case "SaveButton":
                    SaveRightSetting();
                    // Reset whether or not the save succeeded.
                    SelectChanged = 0;
                    break;
                case "SysHelpButton":
                    System.Windows.Forms.SendKeys.Send("{F1}");//调用系统帮助
                    break;
                case "ExitButton":
                    Close();
                    break;
            }
        }
        #endregion

        #region 子方法
        /// <summary>
        /// 获取权限信息
        /// </summary>
        /// <returns></returns>
        private System.Data.DataTable GetRightData()
        {
            // Role mode: the role tree carries the checkboxes and the selected user is the fixed
            // side; the else branch swaps the two trees.
            if (this.ButRole.Checked)
            {
                //向上读取父节点编码
                System.Data.DataTable dtFunction = CallRecursive(tvFunction);
                // Keeps each checked tag once. With user U1 selected and leaves R1 and R2 checked,
                // the result is the rows (U1, R1) and (U1, R2).
                System.Data.DataTable dtParent = GetParentCode(this.MenuListCodeScheme, dtFunction);

                System.Data.DataTable TreeTable = new System.Data.DataTable("TreeTable");
                TreeTable.Columns.Add("UserCode");
                TreeTable.Columns.Add("RoleCode");

                string usercode = "";
                if (tvUser.Nodes.Count > 0)
                    usercode = tvUser.SelectedNode.Tag.ToString();

                System.Data.DataRow dtRow = null;

                for (int i = 0; i < dtParent.Rows.Count; i++)
                {
                    dtRow = TreeTable.NewRow();
                    dtRow["UserCode"] = usercode;
                    string sValue = dtParent.Rows[i]["Value"].ToString();
                    dtRow["RoleCode"] = sValue;
                    TreeTable.Rows.Add(dtRow);
                }
                return TreeTable;
            }
            else
            {
                //向上读取父节点编码
                System.Data.DataTable dtFunction = CallRecursive(tvUser);
                // User mode: the checked leaves of the user tree become UserCode values, each
                // paired with the code of the selected role.
                System.Data.DataTable dtParent = GetParentCode(this.MenuListCodeScheme, dtFunction);

                System.Data.DataTable TreeTable = new System.Data.DataTable("TreeTable");
                TreeTable.Columns.Add("UserCode");
                TreeTable.Columns.Add("RoleCode");

                string rolecode = "";
                if (tvFunction.Nodes.Count > 0)
                    rolecode = tvFunction.SelectedNode.Tag.ToString();

                System.Data.DataRow dtRow = null;

                for (int i = 0; i < dtParent.Rows.Count; i++)
                {
                    dtRow = TreeTable.NewRow();
                    dtRow["RoleCode"] = rolecode;
                    string sValue = dtParent.Rows[i]["Value"].ToString();
                    dtRow["UserCode"] = sValue;
                    TreeTable.Rows.Add(dtRow);
                }
                return TreeTable;
            }

        }
        /// <summary>
        /// 保存权限设置
        /// </summary>
        private bool SaveRightSetting()
        {

            // A selected node with children is the tree's root rather than a single user or role,
            // so saving is refused until a leaf is chosen.
            if (this.ButRole.Checked)
            {
                if (tvUser.Nodes.Count > 0)
                {
                    if (this.tvUser.SelectedNode.Nodes.Count > 0)
                    {
                        MessageWindow.Show("请先选择拥有此角色的用户！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
            }
            else
            {
                if (tvFunction.Nodes.Count > 0)
                {
                    if (this.tvFunction.SelectedNode.Nodes.Count > 0)
                    {
                        MessageWindow.Show("请先选择拥有此用户的角色！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
            }

            // UserOrRole tells the server which side the Code column names: 1 for a user in role
            // mode, 0 for a role in user mode.
            string sType;
            if (this.ButRole.Checked)
                sType = "1";
            else
                sType = "0";

            // The request DataSet holds the OperationData row (database, selected code,
            // UserOrRole) and the TreeTable of pairs built by GetRightData.
            System.Data.DataTable dtRight = GetRightData();

            ZENLEREX.Win.Common.AccessDataSet accessDataSet = new ZENLEREX.Win.Common.AccessDataSet();
            System.Data.DataSet dsSend = accessDataSet.CreatInDataSet("Gy_UserRole_SavePrjRight");

            System.Data.DataTable dtSend = new System.Data.DataTable("OperationData");
            dtSend.Columns.Add("DataBasesName");
            dtSend.Columns.Add("Code");
            dtSend.Columns.Add("UserOrRole");
            System.Data.DataRow drSend = dtSend.NewRow();
            drSend["DataBasesName"] = DataBasesName;

            String sCode = "";
            if (this.ButRole.Checked)
            {
                if (tvUser.Nodes.Count > 0)
                    sCode = tvUser.SelectedNode.Tag.ToString().Trim();
                drSend["Code"] = sCode;
            }
            else
            {
                if (tvFunction.Nodes.Count > 0)
                    sCode = tvFunction.SelectedNode.Tag.ToString().Trim();
                drSend["Code"] = sCode;
            }
            drSend["UserOrRole"] = sType;
            dtSend.Rows.Add(drSend);
            dsSend.Tables.Add(dtSend);
            dsSend.Tables.Add(dtRight);

            // With no code available the method returns false here, before any request is sent and
            // without showing a message.
            if (sCode == "") return false;

            System.Data.DataSet dsRecieve = new DataSet();
            // On failure the reply is read as holding an Exception table, and the Message of its
            // first row is shown.
            if (ZENLEREX.Win.Common.StaticVariable.sZENLEREXWebService.Execute(dsSend, ref dsRecieve))
            {
                MessageWindow.Show("保存成功！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return true;
            }
            else
            {
                MessageWindow.Show(dsRecieve.Tables["Exception"].Rows[0]["Message"].ToString().Trim(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

        }
        /// <summary>
        /// 查询操作列表
        /// </summary>
        /// <param name="tv"></param>
        /// <returns></returns>
        private bool QueryOperation(TreeView tv)
        {
            // Asks the server for roles for the user selected in tvUser, whichever tree is passed
            // in. Each returned row has RoleCode, RoleName and a Flag, and a Flag of 1 makes the
            // node checked.
            ZENLEREX.Win.Common.AccessDataSet accessDataSet = new ZENLEREX.Win.Common.AccessDataSet();
            DataSet dsSend = accessDataSet.CreatInDataSet("Gy_UserRole_UserTree");
            DataTable dtSend = new DataTable("OperationData");
            dtSend.Columns.Add("DataBasesName");
            dtSend.Columns.Add("UserCode");
            DataRow drSend = dtSend.NewRow();
            drSend["DataBasesName"] = DataBasesName;
            // Uses the selected user node's Tag. The root's Tag is an empty string, so selecting
            // the root sends an empty UserCode.
            drSend["UserCode"] = tvUser.SelectedNode.Tag.ToString();
            dtSend.Rows.Add(drSend);
            dsSend.Tables.Add(dtSend);

            DataSet dsRecieve = new DataSet();
            if (ZENLEREX.Win.Common.StaticVariable.sZENLEREXWebService.Execute(dsSend, ref dsRecieve))
            {
                StaticFunctionTable = dsRecieve.Tables["BaseSetDataTable"].Copy();                
                DataTable dt = dsRecieve.Tables["BaseSetDataTable"].Copy();
                // The first call builds the role tree. Later calls keep the nodes and set each
                // node's check state from its matching row, inside BeginUpdate/EndUpdate so the
                // tree does not repaint for every node.
                if (SelectRole == 0)
                    this.AddTreeNode(dt, tv);
                else
                {
                    this.tvFunction.BeginUpdate();
                    RoleTreeCallRecursive(tvFunction, dt);
                    this.tvFunction.EndUpdate();
                }
                return true;
            }
            else
            {
                MessageWindow.Show(dsRecieve.Tables["Exception"].Rows[0]["Message"].ToString().Trim(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // On failure the target tree is emptied.
                tv.Nodes.Clear();
                return false;
            }
        }
        /// <summary>
        /// 查询操作列表
        /// </summary>
        /// <param name="tv"></param>
        /// <returns></returns>
        private bool QueryAllUserOperation(TreeView tv)
        {
            // Same UserOrRole code as in SaveRightSetting.
            string sType;
            if (this.ButRole.Checked)
                sType = "1";
            else
                sType = "0";

            ZENLEREX.Win.Common.AccessDataSet accessDataSet = new ZENLEREX.Win.Common.AccessDataSet();
            DataSet dsSend = accessDataSet.CreatInDataSet("Gy_UserRole_AllProject");
            DataTable dtSend = new DataTable("OperationData");
            dtSend.Columns.Add("DataBasesName");
            dtSend.Columns.Add("UserOrRole");
            DataRow drSend = dtSend.NewRow();
            drSend["DataBasesName"] = DataBasesName;
            drSend["UserOrRole"] = sType;
            // In user mode the request also carries the role selected in tvFunction, so the
            // returned Flag values refer to that role.
            if (this.ButUser.Checked)
            {
                dtSend.Columns.Add("RoleCode");
                drSend["RoleCode"] = tvFunction.SelectedNode.Tag.ToString();
            }
            dtSend.Rows.Add(drSend);
            dsSend.Tables.Add(dtSend);

            #region 2014-09-08修改：20140127043 用户角色界面，新增用户，添加的用户显示不出来

            // Filter text, read only on the cached path below.
            string sUser = this.txtUser.Text.Trim();
            DataRow[] Dr_User = null;

            #endregion

            DataSet dsRecieve = new DataSet();
            // UserRoleChange 0 means a server query; 1 means the call came from the filter box and
            // uses the cached table.
            if (this.UserRoleChange == 0)
                if (ZENLEREX.Win.Common.StaticVariable.sZENLEREXWebService.Execute(dsSend, ref dsRecieve))
                {
  
                    DataTable dt = dsRecieve.Tables["BaseSetDataTable"];

                    // Only the first call rebuilds the tree. Later calls only update the nodes
                    // already present, so users left out by an earlier filter are not added back
                    // here.
                    if (SelectUser == 0)
                        this.AddUserTreeNode(dt, tv);
                    else
                    {
                        this.tvUser.BeginUpdate();
                        UserTreeCallRecursive(tvUser, dt);
                        this.tvUser.EndUpdate();

                    }

                    // The cache is replaced after every successful server query, so the filter
                    // always works on the latest user list fetched.
                    this.Dt_UserRoleData = dt.Copy();
                    
                    // NameToChar holds what CommonFunction.GetFirstLetter returns for each trimmed
                    // UserName, so the filter can match on it as well as on UserCode.
                    Dt_UserRoleData.Columns.Add("NameToChar");
                    for (int i = 0; i < Dt_UserRoleData.Rows.Count; i++)
                    {
                        Dt_UserRoleData.Rows[i]["NameToChar"] = CommonFunction.GetFirstLetter(Dt_UserRoleData.Rows[i]["UserName"].ToString().Trim());
                    }

                    return true;
                }
                else
                {
                    MessageWindow.Show(dsRecieve.Tables["Exception"].Rows[0]["Message"].ToString().Trim(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    tvUser.Nodes.Clear();
                    return false;
                }
            else
            {
                DataTable Dt_Temp = this.Dt_UserRoleData;

                #region 2014-09-08修改：20140127043 用户角色界面，新增用户，添加的用户显示不出来

                // The escaped text is used as a prefix: typing ab gives UserCode LIKE 'ab%' OR
                // NameToChar LIKE 'ab%', and an empty box gives the pattern '%', which matches any
                // non-null UserCode.
                string sFilter = EscapeLikeValue(sUser);
                Dr_User = Dt_Temp.Select("UserCode LIKE '" + sFilter + "%' OR NameToChar LIKE '" + sFilter + "%'");

                // Clone copies the columns without the rows, so matching rows can be added through
                // their ItemArray.
                DataTable Dt_User = Dt_UserRoleData.Clone();

                // With no match, the tree is left as it was and still shows the earlier list.
                if (Dr_User.Length > 0)
                {
                    foreach (DataRow r in Dr_User)
                        Dt_User.Rows.Add(r.ItemArray);

                    this.AddUserTreeNode(Dt_User, tv);
                }

                // Selects the first user under the root. When this changes the selection,
                // tvUser_AfterSelect fires and reloads that user's role checks.
                TreeNode tn = this.tvUser.Nodes[0];
                tvUser.SelectedNode = tn.Nodes[0];
                // Cleared so the next call, such as selecting a role in user mode, goes to the
                // server again.
                this.UserRoleChange = 0;

                #endregion

                return true;
            }
        }
        /// <summary>
        /// 转义过滤表达式中LIKE条件的特殊字符
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeLikeValue(string value)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(value)) return value;
            System.Text.StringBuilder sb = new System.Text.StringBuilder(value.Length);
            foreach (char ch in value)
            {
                switch (ch)
                {
                    // A single quote is doubled so it cannot end the string literal in the Select
                    // expression.
                    case '\'':
                        sb.Append("''");
                        break;
                    case '[':
                    case ']':
                    case '*':
                    // These characters are wildcards or brackets in DataTable LIKE patterns, and
                    // wrapping each in brackets makes it literal: a%b' becomes a[%]b''.
                    case '%':
                        sb.Append('[').Append(ch).Append(']');
                        break;
                    default:
                        sb.Append(ch);
                        break;
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// 加载权限树
        /// </summary>
        /// <param name="dtCodeHelp"></param>
        /// <param name="tvTree"></param>
        private void AddTreeNode(System.Data.DataTable dtCodeHelp, System.Windows.Forms.TreeView tvTree)
        {
            // With no rows, the tree is cleared and nothing is selected.
            if (dtCodeHelp.Rows.Count == 0)
            {
                tvTree.BeginUpdate();
                tvTree.Nodes.Clear();
                tvTree.EndUpdate();
            }
            else
            {
                System.String sNameField = "RoleName";
                System.String sCodeField = "RoleCode";

                tvTree.BeginUpdate();
                tvTree.Nodes.Clear();
                //增加根节点
                TreeNode treeRoot = new TreeNode("用户角色");
                treeRoot.Tag = "0";
                treeRoot.Checked = false;
                tvTree.Nodes.Add(treeRoot);
                //循环增加第一级节点
                for (int i = 0; i < dtCodeHelp.Rows.Count; i++)
                {
                    DataRow row = dtCodeHelp.Rows[i];
                    string strName = row[sNameField].ToString().Trim();
                    string code = row[sCodeField].ToString().Trim();
                    // Every role gets the fixed parent "0", which is the root's Tag, so the lookup
                    // below finds the root and the tree is one level deep.
                    string parentCode = "0";
                    // int.Parse throws if Flag is empty or is not an integer string.
                    int flag = int.Parse(row["Flag"].ToString());
                    TreeNode node = new TreeNode("(" + code + ")" + strName);
                    node.Tag = code;
                    if (flag == 1) node.Checked = true;
                    if (parentCode == "")
                    {
                        tvTree.Nodes.Add(node);
                        node.Expand();
                        continue;
                    }
                    TreeNode treeNode = this.CallRecursive(tvTree, parentCode);
                    if (treeNode != null) treeNode.Nodes.Add(node);
                }
                System.Windows.Forms.TreeNodeCollection nodes = tvTree.Nodes;
                foreach (System.Windows.Forms.TreeNode childNode in nodes)
                {
                    childNode.Expand();
                }
                tvTree.EndUpdate();
                // Selecting the root fires tvFunction_AfterSelect, which queries users only in
                // user mode.
                if (tvTree.Nodes.Count > 0)
                    tvTree.SelectedNode = tvTree.Nodes[0];
            }
        }
        /// <summary>
        /// 加载用户树
        /// </summary>
        /// <param name="dtCodeHelp"></param>
        /// <param name="tvTree"></param>
        private void AddUserTreeNode(System.Data.DataTable dtCodeHelp, System.Windows.Forms.TreeView tvTree)
        {
            if (dtCodeHelp.Rows.Count == 0)
            {
                tvTree.BeginUpdate();
                tvTree.Nodes.Clear();
                tvTree.EndUpdate();
            }
            else
            {
                System.String sCodeField = "UserCode";
                System.String sNameField = "UserName";

                tvTree.BeginUpdate();
                tvTree.Nodes.Clear();
                //增加根节点
                TreeNode treeRoot = new TreeNode("系统用户");
                // Empty Tag on the root: SaveRightSetting rejects it because it has children, and
                // QueryOperation sends it as an empty UserCode.
                treeRoot.Tag = "";
                tvTree.Nodes.Add(treeRoot);
                //循环增加第一级节点
                for (int i = 0; i < dtCodeHelp.Rows.Count; i++)
                {
                    DataRow row = dtCodeHelp.Rows[i];
                    string strName = row[sNameField].ToString().Trim();
                    string code = row[sCodeField].ToString().Trim();
                    int flag = int.Parse(row["Flag"].ToString());
                    TreeNode node = new TreeNode("(" + code + ")" + strName);
                    node.Tag = code;
                    if (flag == 1) node.Checked = true;
                    
                    // Users are added flat under the root, with no deeper nesting.
                    treeRoot.Nodes.Add(node);
                    continue;
                }
                tvTree.ExpandAll();
                tvTree.EndUpdate();
                // Only role mode selects the root automatically. That selection fires
                // tvUser_AfterSelect, which loads role checks for the root's empty code.
                if (this.ButRole.Checked&&tvTree.Nodes.Count > 0)
                    tvTree.SelectedNode = tvTree.Nodes[0];
            }
        }

        //树和树节点递归函数：依次循环读取各个节点，判断与sKey值是否一致，如果一致就返回当前节点，＜br＞
        //如果本身一致，继续读取下层节点，依次循环读取，如果一致返回，一直到树最后一个节点结束，返回null。
        private System.Windows.Forms.TreeNode GetRecursive(System.Windows.Forms.TreeNode treeNode, string sKey)
        {
            // Preorder search over the node itself and then each child subtree in order. It
            // returns the first node whose Tag text equals sKey, or null.
            if (treeNode.Tag != null && treeNode.Tag.ToString() == sKey) return treeNode;
            foreach (System.Windows.Forms.TreeNode node in treeNode.Nodes)
            {
                System.Windows.Forms.TreeNode resultNode = GetRecursive(node, sKey);
                if (resultNode != null) return resultNode;
            }
            return null;
        }
        //依次读取根节点，并与sKey值进行比较，如果一致返回当前节点，如果不一致继续向下读取。
        private System.Windows.Forms.TreeNode CallRecursive(System.Windows.Forms.TreeView treeView, string sKey)
        {
            // Searches each top-level node's subtree in order with GetRecursive, and returns null
            // if no node has that Tag.
            System.Windows.Forms.TreeNodeCollection nodes = treeView.Nodes;
            foreach (System.Windows.Forms.TreeNode node in nodes)
            {
                System.Windows.Forms.TreeNode resultNode = GetRecursive(node, sKey);
                if (resultNode != null) return resultNode;
            }
            return null;
        }
        //树和树节点递归函数：依次循环读取各个节点的Tag值，把Tag值存入DataTable中(要求只存Checked=true的叶子节点)。
        private System.Data.DataTable CallRecursive(System.Windows.Forms.TreeView treeView)
        {
            //创建一个DataTable，用来存储Tag值
            System.Data.DataTable dtCheck = new System.Data.DataTable("CheckTable");
            System.Data.DataRow dtRow = null;
            //给DataTable增添节点属性
            dtCheck.Columns.Add("NodeTag");
            dtCheck.Columns.Add("NodeIndex");
            //依次读取根节点
            System.Windows.Forms.TreeNodeCollection nodes = treeView.Nodes;
            // Collects the Tag of every checked node that has no children: top-level nodes here
            // and deeper ones through GetRecursive. A checked node that has children adds nothing
            // itself.
            foreach (System.Windows.Forms.TreeNode treeNode in nodes)
            {
                //如果节点为叶子节点
                if (treeNode.Checked && treeNode.Nodes.Count == 0)
                {
                    dtRow = dtCheck.NewRow();
                    //存储Tag值
                    dtRow["NodeTag"] = treeNode.Tag.ToString();
                    dtCheck.Rows.Add(dtRow);
                }
                GetRecursive(treeNode, dtCheck);
            }
            return dtCheck;
        }
        //树和树节点递归函数：依次循环读取非根树的节点的Tag值，把Tag值存入DataTable中(要求只存Checked=true的叶子节点)。
        private void GetRecursive(System.Windows.Forms.TreeNode treeNode, System.Data.DataTable dtCheck)
        {
            System.Data.DataRow row = null;
            foreach (System.Windows.Forms.TreeNode node in treeNode.Nodes)
            {
                // Same leaf rule as the caller, applied at every depth.
                if (node.Checked && node.Nodes.Count == 0)
                {
                    row = dtCheck.NewRow();
                    row["NodeTag"] = node.Tag.ToString();
                    dtCheck.Rows.Add(row);
                }
                GetRecursive(node, dtCheck);
            }
        }
        //选择菜单树实现递归调用函数
        private void CheckRecursive(System.Windows.Forms.TreeNode treeNode, bool CheckFlag)
        {
            // Sets every descendant to the parent's state. Each assignment raises AfterCheck
            // again, so the cascade also runs from each child.
            foreach (System.Windows.Forms.TreeNode node in treeNode.Nodes)
            {
                node.Checked = CheckFlag;
                CheckRecursive(node, CheckFlag);
            }
        }
        // 权限树递归
        private void tvFunction_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            // Any check change, including one made by code, marks the permissions as changed and
            // then pushes the same state down to all child nodes, so checking the role root checks
            // every role.
            SelectChanged = 1;
            CheckRecursive(e.Node, e.Node.Checked);
        }
        // 节点栏
        private void tvUser_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            // Fires in both modes and refreshes the role tree's check marks from the server for
            // the newly selected user.
            QueryOperation(tvFunction);
            // The refresh sets check states and so raises AfterCheck; clearing the flag afterwards
            // marks the loaded state as unchanged.
            SelectChanged = 0;
        }


        /// <summary>
        /// 获取不重复的节点编码
        /// </summary>
        /// <param name="CodeRule"></param>
        /// <param name="dtFunction"></param>
        /// <returns></returns>
        private DataTable GetParentCode(string CodeRule, DataTable dtFunction)
        {
            // Keeps each NodeTag once, in first-seen order: A, B, A gives A, B.
            DataTable dtCode = new DataTable("AllNode");
            dtCode.Columns.Add("Value");
            DataRow dtRow = null;

            string sCode = "";
            foreach (DataRow dr in dtFunction.Rows)
            {
                sCode = dr["NodeTag"].ToString();
                //未存储过的编码存储到表中
                if (dtCode.Select("Value='" + sCode + "'").Length <= 0)
                {
                    dtRow = dtCode.NewRow();
                    dtRow["Value"] = sCode;
                    dtCode.Rows.Add(dtRow);
                }
            }
            return dtCode;
        }

        /// <summary>
        /// 用户表树和树节点递归函数：依次循环读取各个节点，按数据表中的Flag值设置节点的选中状态。
        /// </summary>
        /// <param name="treeNode">树控件中的某个节点</param>
        /// <returns></returns>
        private System.Windows.Forms.TreeNode UserTreeGetRecursive(System.Windows.Forms.TreeNode treeNode, DataTable dt)
        {
            // Sets the node's check from the first row whose UserCode matches its trimmed Tag.
            // Nodes with no matching row keep their previous state.
            if (treeNode.Tag != null)
            {
                string code = treeNode.Tag.ToString().Trim();
                DataRow[] dr = dt.Select("UserCode='" + code + "'");
                if (dr != null && dr.Length > 0)
                {
                    int flag = int.Parse(dr[0]["Flag"].ToString());
                    treeNode.Checked = (flag == 1 ? true : false);
                }
            }
            // Every child call returns null as well, so the whole subtree is visited and the
            // result is null in every case.
            foreach (System.Windows.Forms.TreeNode childNode in treeNode.Nodes)
            {
                System.Windows.Forms.TreeNode resultNode = UserTreeGetRecursive(childNode,dt);
                if (resultNode != null) return resultNode;
            }
            return null;
        }

        /// <summary>
        /// 用户表树和树节点递归函数：依次读取根节点，按数据表设置各节点的选中状态。
        /// </summary>
        /// <param name="treeView">树控件</param>
        /// <returns></returns>
        private System.Windows.Forms.TreeNode UserTreeCallRecursive(System.Windows.Forms.TreeView treeView, DataTable dt)
        {
            // Walks every top-level node with UserTreeGetRecursive. The result is always null, so
            // callers use this only for its effect on check states.
            System.Windows.Forms.TreeNodeCollection nodes = treeView.Nodes;
            foreach (System.Windows.Forms.TreeNode treeNode in nodes)
            {
                System.Windows.Forms.TreeNode resultNode = UserTreeGetRecursive(treeNode, dt);
                if (resultNode != null) return resultNode;
            }
            return null;
        }

        /// <summary>
        /// 角色表树和树节点递归函数：依次循环读取各个节点，按数据表中的Flag值设置节点的选中状态。
        /// </summary>
        /// <param name="treeNode">树控件中的某个节点</param>
        /// <returns></returns>
        private System.Windows.Forms.TreeNode RoleTreeGetRecursive(System.Windows.Forms.TreeNode treeNode, DataTable dt)
        {
            // Matches on RoleCode. Setting Checked raises tvFunction_AfterCheck, which also
            // applies the new state to that node's children.
            if (treeNode.Tag != null)
            {
                string code = treeNode.Tag.ToString().Trim();
                DataRow[] dr = dt.Select("RoleCode='" + code + "'");
                if (dr != null && dr.Length > 0)
                {
                    int flag = int.Parse(dr[0]["Flag"].ToString());
                    treeNode.Checked = (flag == 1 ? true : false);
                }
            }
            foreach (System.Windows.Forms.TreeNode childNode in treeNode.Nodes)
            {
                System.Windows.Forms.TreeNode resultNode = RoleTreeGetRecursive(childNode,dt);
                if (resultNode != null) return resultNode;
            }
            return null;
        }

        /// <summary>
        /// 角色表树和树节点递归函数：依次读取根节点，按数据表设置各节点的选中状态。
        /// </summary>
        /// <param name="treeView">树控件</param>
        /// <returns></returns>
        private System.Windows.Forms.TreeNode RoleTreeCallRecursive(System.Windows.Forms.TreeView treeView, DataTable dt)
        {
            System.Windows.Forms.TreeNodeCollection nodes = treeView.Nodes;
            foreach (System.Windows.Forms.TreeNode treeNode in nodes)
            {
                System.Windows.Forms.TreeNode resultNode = RoleTreeGetRecursive(treeNode,dt);
                if (resultNode != null) return resultNode;
            }
            return null;
        }


        #endregion


        /// <summary>
        /// Button checkbox按钮，控制调整栏显示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButRole_CheckedChanged(object sender, System.EventArgs e)
        {
           
            // Runs whenever ButRole gains or loses its check, so it handles both modes; the else
            // branch is user mode.
            if (this.ButRole.Checked)
            {
                //原树加载根节点
                String sTag = "";
                // Remembers the selected user's code so the same user can be selected again after
                // the switch.
                if (this.tvUser.Nodes.Count > 0)
                    sTag = tvUser.SelectedNode.Tag.ToString().Trim();
                // Only the tree on the editable side shows checkboxes.
                this.tvUser.CheckBoxes = false;
                this.tvFunction.CheckBoxes = true;
                this.tvUser.ExpandAll();
                if (tvUser.Nodes.Count > 0)
                {
                    // Selects the root first and then the child whose trimmed Tag matches; each
                    // selection change fires tvUser_AfterSelect and reloads the role checks. If no
                    // child matches, the root stays selected.
                    this.tvUser.SelectedNode = tvUser.Nodes[0];
                    TreeNode fatherNode = tvUser.Nodes[0];
                    for (int i = 0; i < fatherNode.Nodes.Count; i++)
                    {
                        if (fatherNode.Nodes[i].Tag.ToString().Trim() == sTag.Trim())
                        {
                            this.tvUser.SelectedNode = fatherNode.Nodes[i];
                            break;
                        }
                    }
                }

            }
            else
            {
                //原树加载根节点
                String sTag = "";
                // The role selected before the switch, which is selected again below.
                if (this.tvFunction.Nodes.Count > 0)
                    sTag = tvFunction.SelectedNode.Tag.ToString().Trim();
                this.tvUser.CheckBoxes = true;
                this.tvFunction.CheckBoxes = false;
                tvFunction.ExpandAll();
                if (this.tvFunction.Nodes.Count > 0)
                {
                    // In user mode each selection here fires tvFunction_AfterSelect, which reloads
                    // the user checks for that role.
                    this.tvFunction.SelectedNode = this.tvFunction.Nodes[0];
                    TreeNode fatherNode = this.tvFunction.Nodes[0];
                    for (int i = 0; i < fatherNode.Nodes.Count; i++)
                    {
                        if (fatherNode.Nodes[i].Tag.ToString().Trim() == sTag.Trim())
                        {
                            this.tvFunction.SelectedNode = fatherNode.Nodes[i];
                            break;
                        }
                    }
                }
    }
        }

        private void tvFunction_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
           
            // Only in user mode does choosing a role load its users; in role mode the role tree is
            // the one being edited.
            if (this.ButUser.Checked)
               QueryAllUserOperation(tvUser);
        
        }

        private void txtUser_TextChanged(object sender, System.EventArgs e)
        {
            //执行查询
            if (tvUser.Nodes.Count > 0)
            {
                // Sends the next query down the cached filter path. This is skipped while the user
                // tree is empty.
                UserRoleChange = 1;
                this.QueryAllUserOperation(tvUser);
            }
        }
        #endregion
    }
}
