/*
 * A login dialog built with ModelEditorForm's layout helpers, with a User ID row and a masked
 * Password row; each property reads and writes its text box directly.
 */
using System.Windows.Forms;

namespace Korzh.EasyQuery.ModelEditor
{
    public class LoginPromptDlg : Form
    {
        private TextBox userIDBox = new TextBox();
        private TextBox passwordBox = new TextBox();

        public LoginPromptDlg()
        {
            // Adds the OK button, the fixed client size and the AcceptButton, so Enter confirms.
            ModelEditorForm.InitDialog(this, "Login");
            ModelEditorForm.AddRow(this, "User ID:", userIDBox, 10);
            ModelEditorForm.AddRow(this, "Password:", passwordBox, 40);
            passwordBox.PasswordChar = '*';
        }

        public string UserID
        {
            get { return userIDBox.Text; }
            set { userIDBox.Text = value; }
        }

        public string Password
        {
            get { return passwordBox.Text; }
            set { passwordBox.Text = value; }
        }
    }
}
