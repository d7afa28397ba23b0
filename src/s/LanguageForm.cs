/*
 * A dialog that lists App.langs. Its OK button stores the selected name in App.lang, sets
 * App.writeSettings to 1 and, as the dialog's result button, closes the dialog with OK.
 */
using System.Windows.Forms;

namespace s
{
    public class LanguageForm : Form
    {
        public LanguageForm()
        {
            ListBox l = new ListBox { Dock = DockStyle.Fill, DataSource = App.langs };
            Button b = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            b.Click += (s, e) => { App.lang = (string)l.SelectedItem; App.writeSettings = 1; };
            Text = "Language"; AcceptButton = b;
            Controls.Add(l); Controls.Add(b);
        }
    }
}
