using System.Windows.Controls;
using System.Windows.Input;

namespace SelvaVel
{
    /// <summary>
    /// A text box for names and expressions with a picker of Greek letters beside it. The chosen
    /// letter is inserted at the caret, as the input pane of the main window does.
    /// </summary>
    public partial class MCControlTextBoxGreek : UserControl
    {
        public MCControlTextBoxGreek()
        {
            InitializeComponent();
        }

        public string Text
        {
            get { return textBox.Text; }
            set { textBox.Text = value; }
        }

        /// <summary>
        /// Adds the small or the capital Greek letters to the picker.
        /// </summary>
        public void fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType mcGreekLetterType)
        {
            foreach (MCExpression.MCGreekSymbolLetter item in MCExpression.mcGreekSymbolArray)
            {
                if (item.mcGreekLetterType == mcGreekLetterType)
                {
                    comboBoxGreek.Items.Add(item.getEntryString());
                }
            }
        }

        /// <summary>
        /// Focus given to the control goes on to the inner text box.
        /// </summary>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (e.NewFocus == this)
            {
                textBox.Focus();
            }
        }

        private void comboBoxGreek_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBoxGreek.SelectedItem != null)
            {
                textBox.SelectedText = MCExpression.MCGreekSymbolLetter.getSymbolFromEntryString(comboBoxGreek.SelectedItem.ToString());
                textBox.CaretIndex = textBox.SelectionStart + textBox.SelectionLength;
                comboBoxGreek.SelectedItem = null;
                textBox.Focus();
            }
        }
    }
}
