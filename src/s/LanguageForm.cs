using System.Windows.Forms;

namespace s
{
    public class LanguageForm : Form
    {
        public LanguageForm()
        {
            ListBox l = new ListBox { Dock = DockStyle.Fill, DataSource = pp.lngfl };
            Button b = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            b.Click += (s, e) => { pp.o0 = (string)l.SelectedItem; pp.f0jikkou = 1; };
            Text = "Language"; AcceptButton = b;
            Controls.Add(l); Controls.Add(b);
        }
    }
}
