/*
 * Shows the program name with the version strings of the running code and of the file format.
 */
using System;
using System.Windows.Forms;

namespace MVc2
{
    /// <summary>
    /// Dialog "Über": program name, code version and file format version.
    /// </summary>
    public class MVAboutForm : MVDialogForm
    {
        public MVAboutForm() : base(null)
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.Controls.Add(new Label
            {
                Text = "MVc2\n\nVersion " + MVUpwardPortables.mvVersionNumber_currentCode.getVersionString() + "\nDateiformat " + MVUpwardPortables.mvVersionNumber_currentFileFormat.getVersionString(),
                Location = new System.Drawing.Point(12, 12),
                AutoSize = true,
            });
            this.AcceptButton = addButton("OK", 120, 3, new EventHandler(this.buttonClose_Click));
            this.ClientSize = new System.Drawing.Size(227, 120);
            this.Text = "Über MVc2";
        }
    }
}
