/*
 * A grid of files, added through an open-file dialog into column 0, whose columns 1 and 2 each
 * show the property picked in a combo box above them. Picking a choice or adding files reloads
 * that column from every file through the shell property API. Ending a cell edit writes the text
 * back, and closing the window rewrites the settings file with the language and both codes.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Shell;

namespace s
{
    public class MainForm : Form
    {
        /// <summary>
        /// Slot 0 stays null so that c[i] matches grid column i; column 0 holds the file path.
        /// </summary>
        ComboBox[] c = { null, new ComboBox(), new ComboBox() };
        DataGridView g = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false };

        public MainForm(string[] f)
        {
            Button b = new Button { Text = App.text["200"], AutoSize = true };
            FlowLayoutPanel t = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            t.Controls.Add(b);
            g.Columns.Add("f", App.text["201"]); g.Columns.Add("a", ""); g.Columns.Add("b", "");
            g.Columns[0].ReadOnly = true;
            for (int i = 1; i < 3; i++)
            {
                // j copies the loop variable so each handler refreshes its own column, not the
                // shared i, which ends at 3.
                int j = i;
                c[i].DropDownStyle = ComboBoxStyle.DropDownList;
                c[i].Items.AddRange(App.choices.Select(v => v[0]).ToArray());
                c[i].SelectedIndex = App.choices.FindIndex(v => v[1] == (i == 1 ? App.code1 : App.code2));
                c[i].SelectedIndexChanged += (s, e) => Col(j);
                t.Controls.Add(c[i]);
            }
            Col(1); Col(2);
            b.Click += (s, e) =>
            {
                OpenFileDialog d = new OpenFileDialog { Multiselect = true };
                if (d.ShowDialog() != DialogResult.OK) { return; }
                foreach (string n in d.FileNames) { g.Rows.Add(n); }
                Col(1); Col(2);
            };
            g.CellEndEdit += (s, e) => Cell(g.Rows[e.RowIndex], e.ColumnIndex, true);
            FormClosing += (s, e) =>
            {
                // Lines 1-8 of the settings are kept; the language, the two codes and o3 follow.
                string[] v = (f ?? File.ReadAllLines(App.settings, System.Text.Encoding.Unicode)).Skip(1).Take(8).Concat(new[] { App.lang, Code(1), Code(2), App.o3 }).ToArray();
                File.WriteAllText(App.settings, App.save(v), System.Text.Encoding.Unicode);
            };
            Text = "propertyhell"; Width = 800; Height = 450;
            Controls.Add(g); Controls.Add(t);
        }

        string Code(int i) { return App.choices[c[i].SelectedIndex][1]; }

        void Col(int i)
        {
            g.Columns[i].HeaderText = c[i].Text;
            // A choice whose code is "x" cannot be edited.
            g.Columns[i].ReadOnly = Code(i) == "x";
            foreach (DataGridViewRow w in g.Rows) { Cell(w, i, false); }
        }

        // Follows the path that Main appended to item.tsv from the file's System properties to the
        // property, then reads its value into the cell or writes the cell's text to it.
        void Cell(DataGridViewRow w, int i, bool write)
        {
            string k = App.keys[Code(i)];
            if (k == "") { w.Cells[i].Value = null; return; }
            object o = ShellFile.FromFilePath((string)w.Cells[0].Value).Properties.System;
            // Skip(1) drops the leading segment of a path such as System.Music.Artist, so Music
            // and then Artist are read by reflection.
            foreach (string n in App.items[k][6].Split('.').Skip(1)) { o = o.GetType().GetProperty(n).GetValue(o); }
            PropertyInfo p = o.GetType().GetProperty("Value");
            string v = (string)w.Cells[i].Value ?? "";
            // For a Strings item the text is split on ';' with empty parts dropped, so "k1;;k2" is
            // written as two values; reading joins them again with ';'.
            if (write) { p.SetValue(o, App.items[k][2] == "Strings" ? (object)v.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries) : v); }
            else { object r = p.GetValue(o); w.Cells[i].Value = r is string[] a ? string.Join(";", a) : r; }
        }
    }
}
