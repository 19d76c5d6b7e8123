/*
 * Builds a fixed-size dialog centered on screen, with no title-bar buttons and no taskbar entry,
 * whose only content is a centered label that fills it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace FreeVoiceChanger
{
    /// <summary>
    /// Small form shown while a file is being opened
    /// </summary>
    public class WaitForm : Form
    {
        public WaitForm()
        {
            Text = "Free Voice Changer";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(260, 60);
            Controls.Add(new Label { Text = "Opening the file, please wait...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
        }
    }
}
