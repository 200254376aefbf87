using System;
using System.Drawing;
using System.Windows.Forms;

namespace MireNex.Forms
{
    /// <summary>
    /// Asks a Yes/No question with a "Don't ask me again" box. A tick given with Yes is kept under
    /// the user's application registry key, and CanAsk is false for that key from then on.
    /// </summary>
    public class QuestionDontAskAgainTickBoxForm : Form
    {
        private CheckBox dontAskCheckBox;
        private string key;

        public QuestionDontAskAgainTickBoxForm(string question, string key)
        {
            this.key = key;

            Label questionLabel = new Label();
            questionLabel.Text = question;
            questionLabel.Location = new Point(12, 12);
            questionLabel.Size = new Size(360, 48);

            dontAskCheckBox = new CheckBox();
            dontAskCheckBox.Text = "Don't ask me again";
            dontAskCheckBox.Location = new Point(12, 66);
            dontAskCheckBox.AutoSize = true;

            Button yesButton = new Button();
            yesButton.Text = "Yes";
            yesButton.DialogResult = DialogResult.Yes;
            yesButton.Location = new Point(216, 92);
            yesButton.Click += yesButton_Click;

            Button noButton = new Button();
            noButton.Text = "No";
            noButton.DialogResult = DialogResult.No;
            noButton.Location = new Point(297, 92);

            Text = "Question";
            ClientSize = new Size(384, 124);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            AcceptButton = yesButton;
            CancelButton = noButton;
            Controls.AddRange(new Control[] { questionLabel, dontAskCheckBox, yesButton, noButton });
        }

        private void yesButton_Click(object sender, EventArgs e)
        {
            // Callers go on without asking once CanAsk is false, so only a Yes is remembered.
            if (dontAskCheckBox.Checked)
                Application.UserAppDataRegistry.SetValue(key, "dontAsk");
        }

        public static bool CanAsk(string key)
        {
            return !"dontAsk".Equals(Application.UserAppDataRegistry.GetValue(key));
        }
    }
}
