/*
 * Builds a small dialog with a read-only, scrollable multi-line text box above one button.
 * Subclasses fill in the text through showDesc and decide where the form appears.
 */
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// 更新说明窗体，download与update共用：只读的说明文字和“确定”按钮
/// </summary>
class VerDescForm : Form
{
    private TextBox txtDesc = new TextBox();

    public VerDescForm()
    {
        Button btnOK = new Button();
        btnOK.Text = "确定";
        btnOK.Dock = DockStyle.Bottom;
        btnOK.DialogResult = DialogResult.OK;
        txtDesc.Multiline = true;
        txtDesc.ReadOnly = true;
        txtDesc.ScrollBars = ScrollBars.Vertical;
        txtDesc.Dock = DockStyle.Fill;
        // The text box is added before the button because docking starts from the last-added
        // control. The button therefore takes the bottom strip first, and Fill gets the rest.
        this.Controls.Add(txtDesc);
        this.Controls.Add(btnOK);
        // Enter and Esc press the same button, so the dialog always closes with DialogResult.OK.
        this.AcceptButton = btnOK;
        this.CancelButton = btnOK;
        this.Text = "更新说明";
        this.ClientSize = new Size(474, 200);
        this.ShowInTaskbar = false;
    }

    protected void showDesc(string desc)
    {
        txtDesc.Text = desc;
    }
}
