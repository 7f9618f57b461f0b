/*
 * Shows a modal single-line text prompt and returns the edited text when the user confirms, or the
 * caller's original value when they cancel or close it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BeldaNor;

/// <summary>一个带确定/取消的文本输入框（微软雅黑字体）。</summary>
internal static class InputPrompt
{
    public static string? Show(IWin32Window? owner, string title, string prompt, string value)
    {
        using var form = new Form
        {
            Text = title,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            StartPosition = FormStartPosition.CenterParent,
            ClientSize = new Size(460, 130),
            MaximizeBox = false,
            MinimizeBox = false,
            Font = new Font(UiText.FontName, 9F),
            AutoScaleMode = AutoScaleMode.None
        };
        // A MaximumSize with zero height lets a long prompt wrap at 430 pixels while growing
        // downward.
        var lbl = new Label { Text = prompt, Location = new Point(12, 12), AutoSize = true, MaximumSize = new Size(430, 0) };
        var txt = new TextBox { Text = value, Location = new Point(12, 52), Width = 430 };
        // Giving the buttons a DialogResult makes a click close the dialog without any Click
        // handler.
        var ok = new Button { Text = UiText.Ok, DialogResult = DialogResult.OK, Location = new Point(256, 90), Size = new Size(88, 28) };
        var cancel = new Button { Text = UiText.Cancel, DialogResult = DialogResult.Cancel, Location = new Point(354, 90), Size = new Size(88, 28) };
        form.Controls.AddRange(new Control[] { lbl, txt, ok, cancel });
        form.AcceptButton = ok;
        form.CancelButton = cancel;

        // Esc also returns the original value.
        return form.ShowDialog(owner) == DialogResult.OK ? txt.Text : value;
    }
}
