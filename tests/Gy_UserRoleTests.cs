/*
 * Drives the user-role form end to end. Each test copies the sample Demo.xml into a fresh
 * temporary folder, points the shared static service at it, opens the form and reads its private
 * controls by reflection. A form timer acts as the user at message boxes: it records each text and
 * presses the first button, so tests can assert on both the trees and the messages. Parallel runs
 * are off because the service and the open-form list are shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZENLEREX.Client.Gy;
using ZENLEREX.Win.Common;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The jobs of the user-role form, each driven through the real form as Program.Main creates it,
/// against the service stand-in on a copy of the sample database.
/// </summary>
public class Gy_UserRoleTests : IDisposable
{
    /// <summary>
    /// Lets Get reach private instance fields and lets Press reach the protected
    /// ToolBar.OnButtonClick.
    /// </summary>
    private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
    /// <summary>
    /// A random name gives each test its own database copy, which Dispose deletes.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    private readonly List<string> messages = new List<string>();
    /// <summary>
    /// This is a Windows Forms timer, so its Tick runs in the UI message loop, including the modal
    /// loop of an open message box, and can close a box while the call that showed it is still
    /// waiting.
    /// </summary>
    private readonly Timer reader = new Timer();

    public Gy_UserRoleTests()
    {
        Directory.CreateDirectory(folder);
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Demo.xml"), Path.Combine(folder, "Demo.xml"));
        // The service is one static instance, so this redirects every Execute the form makes to
        // the copy in this test's folder.
        StaticVariable.sZENLEREXWebService.DataFolder = folder;
        // A person reads each message box and presses its first button.
        reader.Interval = 50;
        reader.Tick += delegate
        {
            // This depends on the message box being a form whose type is named MessageBoxForm,
            // with private fields msgbox_text and buttons.
            Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
            if (box == null) return;
            messages.Add(Get<string>(box, "msgbox_text"));
            // Pressing the first button closes the box, so the form code that showed it can return
            // and the test can go on.
            Get<Button[]>(box, "buttons")[0].PerformClick();
        };
        reader.Start();
    }

    public void Dispose()
    {
        reader.Dispose();
        // The list is copied first, because disposing a form takes it out of OpenForms during the
        // loop.
        foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Dispose();
        Directory.Delete(folder, true);
    }

    private static T Get<T>(object owner, string field)
    {
        return (T)owner.GetType().GetField(field, Any).GetValue(owner);
    }

    /// <summary>
    /// Same setup as Program.Main, but Show returns at once instead of running a message loop, so
    /// the test can drive the form. ServiceError shows the service has already been asked for data
    /// by the time Show returns.
    /// </summary>
    private static Gy_UserRole Open(string database)
    {
        Gy_UserRole form = new Gy_UserRole();
        form.DataBasesName = database;
        form.Show();
        return form;
    }

    private static void Press(Gy_UserRole form, string tag)
    {
        ToolBarButton button = form.toolBarBase.Buttons.Cast<ToolBarButton>().First(b => (string)b.Tag == tag);
        // Raises the toolbar's ButtonClick for the given button, as a real click would.
        typeof(ToolBar).GetMethod("OnButtonClick", Any).Invoke(form.toolBarBase, new object[] { new ToolBarButtonClickEventArgs(button) });
    }

    private static string[] Texts(TreeView tree)
    {
        // Lists only the children of the first root node and throws if the tree has no root.
        return tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
    }

    private static string Ticked(TreeView tree)
    {
        // Tags of the ticked children in tree order, joined by commas, for example "01,02".
        return string.Join(",", tree.Nodes[0].Nodes.Cast<TreeNode>().Where(n => n.Checked).Select(n => (string)n.Tag));
    }

    private static TreeNode Node(TreeView tree, string code)
    {
        return tree.Nodes[0].Nodes.Cast<TreeNode>().First(n => (string)n.Tag == code);
    }

    private static void Select(TreeView tree, string code)
    {
        // Setting SelectedNode stands in for a click, and the asserts that follow show the form
        // refreshing the other tree from it.
        tree.SelectedNode = Node(tree, code);
    }

    private static void Tick(TreeView tree, string code, bool ticked)
    {
        Node(tree, code).Checked = ticked;
    }

    [Fact]
    public void StartShowsEveryUserAndRoleInRoleMode()
    {
        Gy_UserRole form = Open("Demo");
        TreeView users = Get<TreeView>(form, "tvUser"), roles = Get<TreeView>(form, "tvFunction");
        Assert.Equal("用户拥有角色", form.Text);
        Assert.Equal("系统用户", users.Nodes[0].Text);
        Assert.Equal(new[] { "(0101)张三", "(0102)李四", "(0201)王五", "(0202)赵六", "(0203)张小明", "(admin)管理员" }, Texts(users));
        Assert.Equal("用户角色", roles.Nodes[0].Text);
        Assert.Equal(new[] { "(01)系统管理员", "(02)财务", "(03)仓库", "(04)销售" }, Texts(roles));
        // Role mode is the default: roles carry check boxes and users do not.
        Assert.True(Get<RadioButton>(form, "ButRole").Checked);
        Assert.True(roles.CheckBoxes);
        Assert.False(users.CheckBoxes);
    }

    [Fact]
    public void SelectingAUserTicksExactlyItsRoles()
    {
        Gy_UserRole form = Open("Demo");
        TreeView users = Get<TreeView>(form, "tvUser"), roles = Get<TreeView>(form, "tvFunction");
        Select(users, "0101");
        Assert.Equal("01,02", Ticked(roles));
        Select(users, "0102");
        Assert.Equal("02", Ticked(roles));
    }

    [Fact]
    public void SavingRolesStoresExactlyTheTickedOnes()
    {
        Gy_UserRole form = Open("Demo");
        TreeView users = Get<TreeView>(form, "tvUser"), roles = Get<TreeView>(form, "tvFunction");
        Select(users, "0102");
        // Ticking the root ticks all four roles, and unticking 01 then leaves 02, 03 and 04 to be
        // saved.
        roles.Nodes[0].Checked = true;
        Assert.Equal("01,02,03,04", Ticked(roles));
        Tick(roles, "01", false);
        Press(form, "SaveButton");
        Assert.Equal(new[] { "保存成功！" }, messages);
        // Moving away and back reloads ticks from the service, and a second form confirms the file
        // was written.
        Select(users, "0101");
        Select(users, "0102");
        Assert.Equal("02,03,04", Ticked(roles));

        form = Open("Demo");
        users = Get<TreeView>(form, "tvUser");
        Select(users, "0102");
        Assert.Equal("02,03,04", Ticked(Get<TreeView>(form, "tvFunction")));
    }

    [Fact]
    public void SavingWithARootSelectedSaysSoAndStoresNothing()
    {
        // The file text is kept, to prove that neither refused save writes anything.
        string database = Path.Combine(folder, "Demo.xml"), before = File.ReadAllText(database);
        Gy_UserRole form = Open("Demo");
        // No user has been selected since opening, so the save should be refused with a message.
        Tick(Get<TreeView>(form, "tvFunction"), "04", true);
        Press(form, "SaveButton");
        Get<RadioButton>(form, "ButUser").PerformClick();
        Tick(Get<TreeView>(form, "tvUser"), "0202", true);
        Press(form, "SaveButton");
        Assert.Equal(new[] { "请先选择拥有此角色的用户！", "请先选择拥有此用户的角色！" }, messages);
        Assert.Equal(before, File.ReadAllText(database));
    }

    [Fact]
    public void UserModeTicksTheUsersOfTheSelectedRole()
    {
        Gy_UserRole form = Open("Demo");
        TreeView users = Get<TreeView>(form, "tvUser"), roles = Get<TreeView>(form, "tvFunction");
        // Selecting user 0201 before switching lets the test check that the selection survives the
        // round trip, coming back with 0201's role 03 ticked.
        Select(users, "0201");
        Get<RadioButton>(form, "ButUser").PerformClick();
        Assert.True(users.CheckBoxes);
        Assert.False(roles.CheckBoxes);
        Select(roles, "02");
        Assert.Equal("0101,0102", Ticked(users));
        Select(roles, "01");
        Assert.Equal("0101,admin", Ticked(users));

        Get<RadioButton>(form, "ButRole").PerformClick();
        Assert.Equal("0201", users.SelectedNode.Tag);
        Assert.Equal("03", Ticked(roles));
    }

    [Fact]
    public void SavingUsersStoresThemForTheSelectedRole()
    {
        Gy_UserRole form = Open("Demo");
        TreeView users = Get<TreeView>(form, "tvUser"), roles = Get<TreeView>(form, "tvFunction");
        Get<RadioButton>(form, "ButUser").PerformClick();
        Select(roles, "02");
        // Role 02 starts as 0101 and 0102, and this swaps 0101 for 0203 before saving.
        Tick(users, "0101", false);
        Tick(users, "0203", true);
        Press(form, "SaveButton");
        Assert.Equal(new[] { "保存成功！" }, messages);
        Select(roles, "01");
        Select(roles, "02");
        Assert.Equal("0102,0203", Ticked(users));

        form = Open("Demo");
        Get<RadioButton>(form, "ButUser").PerformClick();
        Select(Get<TreeView>(form, "tvFunction"), "02");
        Assert.Equal("0102,0203", Ticked(Get<TreeView>(form, "tvUser")));
    }

    [Fact]
    public void FilterNarrowsUsersByCodeOrInitials()
    {
        Gy_UserRole form = Open("Demo");
        TreeView users = Get<TreeView>(form, "tvUser"), roles = Get<TreeView>(form, "tvFunction");
        TextBox filter = Get<TextBox>(form, "txtUser");
        // Matching ignores case against initials, because 张三 yields "zs". The first remaining user
        // is selected and its roles are ticked.
        filter.Text = "ZS";
        Assert.Equal(new[] { "(0101)张三" }, Texts(users));
        Assert.Equal("0101", users.SelectedNode.Tag);
        Assert.Equal("01,02", Ticked(roles));
        // 0102 is left out even though it contains "02", so code matching is on the start of the
        // code.
        filter.Text = "02";
        Assert.Equal(new[] { "(0201)王五", "(0202)赵六", "(0203)张小明" }, Texts(users));
        Assert.Equal("03", Ticked(roles));
        // Neither a percent sign nor a quote widens the list or raises an error; three users stay
        // listed.
        filter.Text = "%";
        Assert.Equal(3, Texts(users).Length);
        filter.Text = "'";
        Assert.Equal(3, Texts(users).Length);
        filter.Text = "";
        Assert.Equal(6, Texts(users).Length);
    }

    [Fact]
    public void FirstLetterTakesPinyinInitialsAndKeepsTheRest()
    {
        Assert.Equal("zxm", CommonFunction.GetFirstLetter("张小明"));
        Assert.Equal("A3ws-b", CommonFunction.GetFirstLetter("A3王松-b"));
    }

    [Fact]
    public void ExitClosesTheFormAndEndsTheProgram()
    {
        Gy_UserRole form = null;
        // Application.Run inside Main blocks until the form closes, so a timer running in that
        // loop presses Exit, letting Main return.
        Timer exit = new Timer { Interval = 100 };
        exit.Tick += delegate
        {
            exit.Stop();
            form = Application.OpenForms.OfType<Gy_UserRole>().Single();
            Press(form, "ExitButton");
        };
        exit.Start();
        // Main is private, so it is called by reflection with "Demo", which the static service
        // resolves in this test's folder.
        typeof(Program).GetMethod("Main", Any).Invoke(null, new object[] { new[] { "Demo" } });
        Assert.True(form.IsDisposed);
    }

    [Fact]
    public void ServiceErrorIsShownAndLeavesTheUserTreeEmpty()
    {
        Gy_UserRole form = Open("NoSuch");
        Assert.Equal(new[] { "数据库“NoSuch”不存在！" }, messages);
        Assert.Empty(Get<TreeView>(form, "tvUser").Nodes);
    }

    [Fact]
    public void HelpProviderGetsTheHelpFileAndKeyword()
    {
        Gy_UserRole form = Open("Demo");
        HelpProvider help = Get<HelpProvider>(form, "helpProviderBase");
        // The value comes from the test's configuration file.
        Assert.Equal("Help.chm", StaticVariable.HelpNamespace);
        Assert.Equal(StaticVariable.HelpNamespace, help.HelpNamespace);
        Assert.Equal("用户权限管理", help.GetHelpKeyword(form));
    }
}
