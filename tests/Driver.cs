using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// WinForms wants one UI thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace mixiRaku.Tests
{
    /// <summary>
    /// Makes a FrmList as Program does, shows it and drives it through its own controls and
    /// handlers, answering the modal dialogs that they open.
    /// </summary>
    sealed class Driver : IDisposable
    {
        public readonly FrmList Form;
        /// <summary>The text of each MessageBox answered so far.</summary>
        public readonly List<string> Shown = new List<string>();
        private readonly Queue<object> answers = new Queue<object>();
        private readonly HashSet<Form> answered = new HashSet<Form>();
        private readonly Timer timer = new Timer { Interval = 50 };

        public Driver(string email = "", string pass = "")
        {
            Form = new FrmList(new ListSetting { email = email, pass = pass });
            Form.Show();
            timer.Tick += AnswerDialogs;
            timer.Start();
        }

        public T Get<T>(string field)
        {
            return (T)typeof(FrmList).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        public void Click(string item)
        {
            Get<ToolStripItem>(item).PerformClick();
        }

        /// <summary>Queues the answers to the next dialogs: a DialogResult for a MessageBox, a path for a file dialog.</summary>
        public void Answer(params object[] results)
        {
            foreach (object result in results)
            {
                answers.Enqueue(result);
            }
        }

        /// <summary>Writes the members file and opens it through ファイルを開く.</summary>
        public string Open(string xml)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(path, xml);
            Answer(path);
            Click("fileMenuItem");
            return path;
        }

        public void Type(string name, string id, string adrs, string auto)
        {
            Get<TextBox>("TxtName").Text = name;
            Get<TextBox>("TxtId").Text = id;
            Get<TextBox>("TxtAdrs").Text = adrs;
            Get<ComboBox>("CmbAuto").Text = auto;
        }

        /// <summary>The inputs, joined as a row is.</summary>
        public string Inputs()
        {
            return string.Join("|", Get<TextBox>("TxtName").Text, Get<TextBox>("TxtId").Text,
                Get<TextBox>("TxtAdrs").Text, Get<ComboBox>("CmbAuto").Text);
        }

        /// <summary>The listed rows, their cells joined with |.</summary>
        public string[] Rows()
        {
            return Get<ListView>("listView").Items.Cast<ListViewItem>()
                .Select(item => string.Join("|", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(cell => cell.Text)))
                .ToArray();
        }

        public static string Member(string name, string id, string adrs, string auto)
        {
            return "<Member><Name>" + name + "</Name><Id>" + id + "</Id><Adrs>" + adrs + "</Adrs><Auto>" + auto + "</Auto></Member>";
        }

        private void AnswerDialogs(object sender, EventArgs e)
        {
            foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && answered.Add(f)).ToList())
            {
                object answer = answers.Count > 0 ? answers.Dequeue() : DialogResult.Cancel;
                if (answer is string path)
                {
                    dialog.ActiveControl.Text = path;
                    dialog.AcceptButton.PerformClick();
                }
                else
                {
                    // Mono's MessageBox form keeps its text in this field.
                    Shown.Add((string)dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(dialog));
                    dialog.DialogResult = (DialogResult)answer;
                }
            }
        }

        public void Dispose()
        {
            timer.Dispose();
            Form.Dispose();
        }
    }
}
