/*
 * Modal login dialog that opens with a given user name and password, lets the user edit them, and
 * reports the outcome through LoginSucceeded and DialogResult; the caller reads UserName and
 * Password afterwards.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BeldaNor;

/// <summary>登录对话框（微软雅黑字体）。</summary>
internal sealed class FrmLogin : Form
{
    private readonly TextBox txtUser = new();
    private readonly TextBox txtPass = new();

    /// <summary>
    /// Spaces around the user name are trimmed, but the password is returned exactly as typed.
    /// </summary>
    public string UserName => txtUser.Text.Trim();
    public string Password => txtPass.Text;

    public FrmLogin(string user, string pass)
    {
        Text = UiText.Login;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowInTaskbar = false;
        ClientSize = new Size(280, 150);
        Font = new Font(UiText.FontName, 9F);
        AutoScaleMode = AutoScaleMode.None;

        var lblUser = new Label { Text = UiText.User, Location = new Point(12, 16), AutoSize = true };
        txtUser.Location = new Point(96, 13);
        txtUser.Size = new Size(168, 24);
        txtUser.Text = user;

        var lblPass = new Label { Text = UiText.Pass, Location = new Point(12, 48), AutoSize = true };
        txtPass.Location = new Point(96, 45);
        txtPass.Size = new Size(168, 24);
        txtPass.UseSystemPasswordChar = true;
        txtPass.Text = pass;

        var btnOk = new Button { Text = UiText.Ok, Location = new Point(40, 80), Size = new Size(88, 28) };
        // OK sets LoginSucceeded before closing; closing from the title bar runs neither handler,
        // so LoginSucceeded keeps its default false.
        btnOk.Click += (_, _) => { LoginSucceeded = true; DialogResult = DialogResult.OK; Close(); };

        var btnCancel = new Button { Text = UiText.Cancel, Location = new Point(148, 80), Size = new Size(88, 28) };
        btnCancel.Click += (_, _) => { LoginSucceeded = false; DialogResult = DialogResult.Cancel; Close(); };

        var btnFree = new Button { Text = UiText.SetFree, Location = new Point(40, 114), Size = new Size(196, 28) };
        // Fills both boxes with fixed free-user credentials without closing, so the user still
        // confirms with OK.
        btnFree.Click += (_, _) => { txtUser.Text = "datafeed.example"; txtPass.Text = "1111"; };

        Controls.AddRange(new Control[] { lblUser, txtUser, lblPass, txtPass, btnOk, btnCancel, btnFree });
        // Enter runs the OK handler and Esc the Cancel handler, so both keys also set
        // LoginSucceeded.
        AcceptButton = btnOk;
        CancelButton = btnCancel;
    }

    public bool LoginSucceeded;
}
