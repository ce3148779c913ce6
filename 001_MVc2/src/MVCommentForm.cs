/*
 * Edits the model's comment text and its show-on-load flag; the fields are filled in the
 * constructor and written back only by OK.
 */
using System;
using System.Windows.Forms;

namespace MVc2
{
    /// <summary>
    /// Dialog "Kommentare und Notizen": the comment text of the model, and whether it is shown
    /// after opening or loading the file.
    /// </summary>
    public class MVCommentForm : MVDialogForm
    {
        private MVComment mvComment;

        private TextBox textBoxText;
        private CheckBox checkBoxOpenAtLoad;

        public MVCommentForm(MVMainForm owner, MVComment mvComment) : base(owner)
        {
            this.mvComment = mvComment;
            InitializeComponent();
            textBoxText.Text = mvComment.text;
            checkBoxOpenAtLoad.Checked = mvComment.openCommentDialogAtLoad;
        }

        private void InitializeComponent()
        {
            this.textBoxText = new TextBox { Location = new System.Drawing.Point(12, 12), Size = new System.Drawing.Size(460, 260), Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical };
            this.Controls.Add(this.textBoxText);
            this.checkBoxOpenAtLoad = new CheckBox { Text = "beim Öffnen und Laden anzeigen", Location = new System.Drawing.Point(12, top(10)), AutoSize = true };
            this.Controls.Add(this.checkBoxOpenAtLoad);
            addButton("OK", 277, 11, new EventHandler(this.buttonOK_Click));
            this.CancelButton = addButton("Abbrechen", 377, 11, new EventHandler(this.buttonClose_Click));
            this.ClientSize = new System.Drawing.Size(484, 335);
            this.Text = "Kommentare und Notizen";
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // The comparison is made before the writes below, since afterwards both sides would
            // always be equal.
            changed = (mvComment.text != textBoxText.Text) || (mvComment.openCommentDialogAtLoad != checkBoxOpenAtLoad.Checked);
            mvComment.text = textBoxText.Text;
            mvComment.openCommentDialogAtLoad = checkBoxOpenAtLoad.Checked;
            Close();
        }
    }
}
