namespace PosPrinterSO
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Interactive health check: shows the seven status flags that CheckHealthInteractive reads
    /// and offers Retry (read again) and OK.
    /// </summary>
    public class ChkHealth : Form
    {
        private static readonly string[] flagNames = { "Pause", "Paper out", "Ribbon out", "Label waiting", "Head open", "Under temperature", "Over temperature" };

        public ChkHealth(bool[] status)
        {
            Text = "Check Health";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(260, 24 * flagNames.Length + 50);

            for (int i = 0; i < flagNames.Length; i++)
            {
                Label lblFlag = new Label();
                lblFlag.Name = "lblFlag" + i;
                lblFlag.AutoSize = true;
                lblFlag.Location = new Point(12, 12 + 24 * i);
                lblFlag.Text = flagNames[i] + ": " + (status[i] ? "Yes" : "No");
                Controls.Add(lblFlag);
            }

            Button btnRetry = new Button();
            btnRetry.Text = "Retry";
            btnRetry.DialogResult = DialogResult.Retry;
            btnRetry.Location = new Point(92, 24 * flagNames.Length + 16);
            Controls.Add(btnRetry);

            Button btnOK = new Button();
            btnOK.Text = "OK";
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Location = new Point(174, 24 * flagNames.Length + 16);
            Controls.Add(btnOK);

            AcceptButton = btnOK;
        }
    }
}
