/*
 * Starts the program: it checks that PowerShell 5.1 is installed, loads the chosen language's
 * tab-separated texts and fills the property item tables before opening MainForm. When items.tsv
 * is present, each row whose first column is a canonical property name gets the reflection path to
 * that property under the shell's System property tree appended, and the result is written as
 * item.tsv. Settings are read as lines from App.settings and then from a file named by the first
 * argument, which overrides them. Indexes 9 to 12 of those lines hold the language, two property
 * codes and a True/False flag. All results go into static fields of App.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;
using System.Threading;
using System.Text;
using System.Management.Automation;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;

namespace s
{
    public class Program
    {
        /// <summary>
        /// WinForms dialogs such as MessageBox and ShowDialog need the single-threaded apartment
        /// that this attribute gives the main thread.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // Walks the property object graph by reflection and maps each CanonicalName to the
            // dotted path that reaches it, stopping once the path is already recorded, so repeat
            // visits end early.
            void GetPaths(object o, Dictionary<string, string> map, string path)
            {
                foreach (PropertyInfo p in o.GetType().GetProperties())
                {
                    // The check runs before each property, so once a path is mapped, no later
                    // sibling of that object is walked under the same path.
                    if (map.ContainsValue(path)) { break; }
                    string name = p.Name;
                    // Chars and Item are indexer names that GetValue cannot read without index
                    // arguments, and the Value properties are not walked either.
                    if (!new string[] { "Chars", "Item", "IconReference", "ValueType", "Value", "ValueAsObject" }.Contains(name))
                    {
                        object value = o.GetType().GetProperty(name).GetValue(o);
                        if (name == "CanonicalName")
                        {
                            // The 12 characters removed are ".Description", so a description found
                            // at "System.Title.Description" maps its canonical name to
                            // "System.Title".
                            if (o is ShellPropertyDescription) { path = path.Remove(path.Length - 12); }
                            // Returning here ends the walk of this object as soon as its canonical
                            // name is recorded.
                            map[String.Format("{0}", value)] = path; return;
                        }
                        // Null values are not descended into, which avoids calling GetType on
                        // null.
                        if (value != null) { GetPaths(value, map, path + "." + name); }
                    }
                }
                return;
            }
            // Full control for the current user on the app folder and on the program file comes
            // before anything is written there; SetAccessControl throws if the process may not
            // change the ACL.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) {
            DirectorySecurity dirs = Directory.GetAccessControl(App.dir);
            dirs.AddAccessRule(new FileSystemAccessRule(new NTAccount(Environment.UserName), FileSystemRights.FullControl, AccessControlType.Allow));
            Directory.SetAccessControl(App.dir, dirs);
            FileSecurity fs = File.GetAccessControl(App.exe);
            fs.AddAccessRule(new FileSystemAccessRule(new NTAccount(Environment.UserName), FileSystemRights.FullControl, AccessControlType.Allow));
            File.SetAccessControl(App.exe, fs);
            }
            // A missing PowerShell engine key counts the same as a wrong version, and either one
            // ends the program.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\PowerShell\3\PowerShellEngine");
            if (key == null) 
            { MessageBox.Show("need powershell5.1"); Environment.Exit(0);} else { var pwshV = key.GetValue("PowerShellVersion");
            // The Length check keeps Remove(3) from throwing. For example, "5.1.19041.1" becomes
            // "5.1" and passes, while "5.0.10586" becomes "5.0" and exits.
            if (pwshV == null || String.Format("{0}",pwshV).Length<3 || String.Format("{0}",pwshV).Remove(3)!="5.1")
            { MessageBox.Show("need powershell5.1"); Environment.Exit(0); }
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (System.IO.Directory.Exists(App.dir+"lang"))
            {
                foreach (string f in System.IO.Directory.GetFiles(App.dir+"lang","*.txt"))
                {
                    // The same two quote characters are later stored in App.o5 and App.o6, so file
                    // names containing them are skipped with a message.
                    if (Path.GetFileName(f).Contains('‘') || Path.GetFileName(f).Contains('’'))
                    { MessageBox.Show("Below langtxt can't handle because its name contain characters ‘ or ’\r\n"+f); continue; }
                    App.langs.Add(Path.GetFileNameWithoutExtension(f));
                }
            }
            if (App.langs.Count() == 0)
            { MessageBox.Show("There isn't langtxt file.propertyhell will terminate"); Environment.Exit(0); }
            string[] saved = null; string[] given = null;
            // Line 9 of the settings file picks the language only when that language file exists;
            // a missing file or short array is swallowed and lang stays unset.
            try { saved = System.IO.File.ReadAllLines(App.settings, System.Text.Encoding.Unicode); if (System.IO.File.Exists(App.dir+"lang\\"+saved[9]+".txt")) { App.lang = saved[9]; } }catch { }
            // This read runs after the saved settings, so an argument file's language wins. With
            // no arguments, args[0] throws, the error is swallowed and given stays null.
            try { given = System.IO.File.ReadAllLines(args[0], System.Text.Encoding.Unicode); if (System.IO.File.Exists(App.dir + "lang\\" + given[9] + ".txt")) { App.lang = given[9]; } } catch { }
            int asked = 0;
            if (App.lang==null)
            { LanguageForm form = new LanguageForm(); form.ShowDialog(); if (form.DialogResult != DialogResult.OK) { Environment.Exit(0); } asked = 1; }
            App.langLines = File.ReadAllLines(App.dir + "lang\\" + App.lang + ".txt",System.Text.Encoding.UTF8);
            foreach (string i in App.langLines)
            {
                // Lines without a tab are ignored, and only the first two fields of a line become
                // a text key and its text.
                if (i.Contains('\t'))
                {
                    string[] words = i.Split('\t');
                    App.text.Add(words[0], words[1]);
                }
            }
            if (System.IO.File.Exists(App.dir+"+\\items.tsv")){
            ShellProperties.PropertySystem system = ShellFile.FromFilePath(App.exe).Properties.System;
            Dictionary<string, string> paths = new Dictionary<string, string>();
            GetPaths(system, paths, "System");
            List<string> rows = new List<string>(File.ReadAllLines(App.dir + "+\\items.tsv", System.Text.Encoding.Unicode));
            // tsv starts as null, but string concatenation treats null as empty, so the first row
            // is appended normally.
            string tsv = null;
            foreach (string line in rows)
            {
                string[] cols = line.Split('\t');
                // The path is appended directly after the row's own text. Rows whose name is not
                // found are copied unchanged.
                if (paths.ContainsKey(cols[0])){tsv += line + paths[cols[0]] + "\r\n";}
                else { tsv += line + "\r\n"; }
            }
            try{File.WriteAllText(App.dir + "+\\item.tsv", tsv, System.Text.Encoding.Unicode);
                // If the write or any delete throws, the remaining deletes are skipped and the
                // error is swallowed.
                if (App.dir!= "C:\\Users\\1\\Desktop\\hel\\")
                {
                    File.Delete(App.dir + "+\\PropertySystemView.cfg");
                    File.Delete(App.dir + "+\\PropertySystemView.exe");
                    File.Delete(App.dir + "+\\inst.js");
                    File.Delete(App.dir + "+\\inst.ps1");
                    File.Delete(App.dir + "+\\inst.bat");
                    File.Delete(App.dir + "+\\items.tsv");
                    File.Delete(App.dir + "+\\u.reg");
                    File.Delete(App.dir + "+\\uninst.reg");
                    File.Delete(App.dir + "+\\r.js");
                }
            }catch { }
            }
            if (!System.IO.File.Exists(App.dir + @"+\item.tsv")) { MessageBox.Show(App.text["016"]); Environment.Exit(0); }
            string[] lines = null;
            // Each failed read shows text 015, and the read is retried until it succeeds.
            while (lines == null)
            {
                try { lines = System.IO.File.ReadAllLines(App.dir + @"+\item.tsv", System.Text.Encoding.Unicode); } catch { MessageBox.Show(App.text["015"]); }
            }
            foreach (string i in lines)
            {
                // Each row needs at least seven tab-separated fields, or indexing throws.
                string[] words = i.Split('\t');
                // An empty display-name column falls back to the canonical name. For example,
                // "System.Title" with an empty second field is shown as "System.Title".
                string name = words[1] != "" ? words[1] : words[0];
                // Slot 0 is left null, slot 1 holds the display name, and slots 2 to 6 hold
                // columns 2 to 6.
                App.items.Add(words[0], new string[] { null, name, words[2], words[3], words[4], words[5], words[6] });
            }
            foreach (var kvp in App.items)
            {
                // Only string-typed, enabled properties that have a code become choices, and
                // System.Author and System.Music.Artist are left out.
                if (new string[] { "String", "Strings" }.Contains(kvp.Value[2])
                    && kvp.Value[4] != ""
                    && kvp.Value[5] == "yes"
                    && kvp.Key != "System.Author"
                    && kvp.Key != "System.Music.Artist")
                {
                    App.choices.Add(new string[] { kvp.Value[1], kvp.Value[4] });
                    App.keys.Add(kvp.Value[4], kvp.Key);
                }
            }
            App.choices.Add(new string[] { App.text["208"], "x" });
            // The fixed "x" choice maps to an empty canonical name.
            App.keys.Add("x", "");
            App.code1 = App.choices[0][1];
            // choices must hold at least two entries, the fixed "x" entry included, before code1 and code2
            // default to the first two codes.
            App.code2 = App.choices[1][1];
            App.o3 = "False";
            try
            {
                // A code is taken only if it is a known key. When saved is null or too short, the
                // exception skips the rest of the block, so a file with 11 lines can set code1 but
                // not code2 or o3.
                if (App.keys.ContainsKey(saved[10])) { App.code1 = saved[10]; }
                if (App.keys.ContainsKey(saved[11])) { App.code2 = saved[11]; }
                if (new string[] { "True", "False" }.Contains(saved[12])) { App.o3 = saved[12]; }
            }
            catch { }
            try
            {
                // This block runs after the saved settings, so valid values from the argument file
                // override them.
                if (App.keys.ContainsKey(given[10])) { App.code1 = given[10]; }
                if (App.keys.ContainsKey(given[11])) { App.code2 = given[11]; }
                if (new string[] { "True", "False" }.Contains(given[12])) { App.o3 = given[12]; }
            }
            catch { }
            // Defaults are written when no settings file exists yet or writeSettings is 1.
            if (App.writeSettings == 1 || !System.IO.File.Exists(App.settings))
            { System.IO.File.WriteAllText(App.dir + "propertyhell.0ph", App.save(new string[] { "", "tn?’‘te?’‘", "", "ky?’’’‘", "", "", "tn?’‘te?’‘", "", App.lang, App.code1, App.code2, App.o3 }), System.Text.Encoding.Unicode); }
            App.o5 = '‘';
            App.o6 = '’';
            if (asked == 1) { MessageBox.Show(App.text["014"]); Environment.Exit(0); }
            // given is null here when no readable argument file was passed.
            new MainForm(given).ShowDialog();
        }
    }
}
