using System;
using System.Collections;
using System.Windows.Forms;

namespace MVc2
{
    /// <summary>
    /// Base of the dialogs that edit the entries of a list in place. The list box on the left
    /// shows the entries, the fields on the right the selected one (with none selected, the
    /// defaults of a new one). "Hinzufügen" adds an entry made from the fields, "Übernehmen"
    /// writes the fields into the selected entry, "Löschen" removes it. Refused fields change
    /// nothing and are reported.
    /// </summary>
    public abstract class MVListForm : MVDialogForm
    {
        private IList entries;

        private ListBox listBoxEntries;
        private Button buttonAdd;
        private Button buttonApply;
        private Button buttonDelete;
        private Button buttonClose;

        protected MVListForm(MVMainForm owner, IList entries, bool listEditable) : base(owner)
        {
            this.entries = entries;
            InitializeComponent();
            buttonAdd.Visible = listEditable;
            buttonDelete.Visible = listEditable;
            fieldsLeft = 220;
        }

        private void InitializeComponent()
        {
            this.ClientSize = new System.Drawing.Size(555, 360);
            this.listBoxEntries = new ListBox { Location = new System.Drawing.Point(12, 12), Size = new System.Drawing.Size(195, 290), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left };
            this.listBoxEntries.SelectedIndexChanged += new EventHandler(this.listBoxEntries_SelectedIndexChanged);
            this.Controls.Add(this.listBoxEntries);
            this.buttonAdd = addButton("Hinzufügen", 220, 11, new EventHandler(this.buttonAdd_Click));
            this.buttonApply = addButton("Übernehmen", 320, 11, new EventHandler(this.buttonApply_Click));
            this.buttonDelete = addButton("Löschen", 420, 11, new EventHandler(this.buttonDelete_Click));
            this.buttonClose = addButton("Schließen", 420, 12, new EventHandler(this.buttonClose_Click));
            foreach (Button b in new[] { buttonAdd, buttonApply, buttonDelete, buttonClose }) b.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.CancelButton = this.buttonClose;
        }

        protected abstract string entryText(object entry);

        protected abstract void showEntry(object entry);

        /// <summary>
        /// Checks the fields and writes them into entry. Returns why they were refused (entry is
        /// then unchanged), or null; a FormatException counts as refusal with its message.
        /// </summary>
        protected abstract string readEntry(object entry);

        /// <summary>
        /// A new entry with default values, or null where the list is not edited here.
        /// </summary>
        protected virtual object newEntry()
        {
            return null;
        }

        /// <summary>
        /// Refills the list box and selects the entry at index (none if out of range).
        /// </summary>
        protected void fillList(int index)
        {
            listBoxEntries.Items.Clear();
            foreach (object entry in entries) listBoxEntries.Items.Add(entryText(entry));
            listBoxEntries.SelectedIndex = (index < entries.Count) ? index : -1;

            object fresh = newEntry();
            if (listBoxEntries.SelectedIndex < 0 && fresh != null) showEntry(fresh);
        }

        private string read(object entry)
        {
            try
            {
                return readEntry(entry);
            }
            catch (FormatException ex)
            {
                return ex.Message;
            }
        }

        private string add()
        {
            object entry = newEntry();
            string error = read(entry);
            if (error != null) return error;

            entries.Add(entry);
            changed = true;
            fillList(entries.Count - 1);
            return null;
        }

        private string apply()
        {
            int i = listBoxEntries.SelectedIndex;
            if (i < 0) return "Kein Eintrag ausgewählt!";

            string error = read(entries[i]);
            if (error != null) return error;

            changed = true;
            fillList(i);
            return null;
        }

        private void listBoxEntries_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listBoxEntries.SelectedIndex >= 0) showEntry(entries[listBoxEntries.SelectedIndex]);
        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            showError(add());
        }

        private void buttonApply_Click(object sender, EventArgs e)
        {
            showError(apply());
        }

        private void buttonDelete_Click(object sender, EventArgs e)
        {
            if (listBoxEntries.SelectedIndex < 0) return;

            entries.RemoveAt(listBoxEntries.SelectedIndex);
            changed = true;
            fillList(-1);
        }

        /// <summary>
        /// Expressions use names ignoring case, so a name must not be empty and must differ,
        /// ignoring case, from the name of every other entry of the given lists.
        /// </summary>
        protected static string checkName(string name, object entry, params IList[] lists)
        {
            if (name.Trim().Length == 0) return "Bitte einen Namen eingeben!";

            foreach (IList list in lists)
            {
                foreach (object other in list)
                {
                    string otherName = other is MVConstDefinition c ? c.name : other is MVFctDefinition f ? f.name : other is MVDatasetDefinition d ? d.name : ((MVMapDefinition)other).name;
                    if (other != entry && string.Equals(otherName, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return "Der Name \"" + name + "\" ist schon vergeben (ohne Unterscheidung von Groß- und Kleinschreibung)!";
                    }
                }
            }
            return null;
        }
    }
}
