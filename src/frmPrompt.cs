/*
 * Builds a fixed-size dialog: subclasses stack labelled text boxes with AddField, then call
 * AddButtons once to put OK and Cancel below them and size the window to fit. The nextTop field is
 * shared between the two calls and grows by 50 for each field. When the form closes with OK,
 * Accept runs so a subclass can copy out its field values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace JalroZo
{
    /// <summary>
    /// The registration dialogs' common layout: labelled text fields, then OK and Cancel. OK hands
    /// the fields to Accept; Cancel or closing the window leaves the caller's values as they were.
    /// </summary>
    public class frmPrompt : Form
    {
        /// <summary>
        /// Top of the next label. With one field the buttons sit at 62 and the client height
        /// becomes 97.
        /// </summary>
        private int nextTop = 12;

        public frmPrompt(string caption)
        {
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(300, 60);
        }

        protected TextBox AddField(string label)
        {
            Controls.Add(new Label { Text = label, Location = new Point(12, nextTop), AutoSize = true });
            TextBox box = new TextBox { Location = new Point(12, nextTop + 18), Width = 276 };
            Controls.Add(box);
            nextTop += 50;
            return box;
        }

        /// <summary>
        /// Call after the last AddField, since the buttons are placed at the current nextTop.
        /// </summary>
        protected void AddButtons()
        {
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(132, nextTop) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(213, nextTop) };
            Controls.Add(ok);
            Controls.Add(cancel);
            // Enter and Escape close the dialog with OK or Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(300, nextTop + 35);
        }

        protected virtual void Accept()
        {
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (DialogResult == DialogResult.OK) Accept();
            base.OnFormClosed(e);
        }
    }
}
