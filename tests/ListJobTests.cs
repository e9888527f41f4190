/*
 * Drives FrmList end to end through Driver, checking the listed rows, the input boxes, the saved
 * XML and the message box texts. Most tests open a members XML file through the file dialog, then
 * press menu and toolbar items. Each dialog answer is queued with Answer before the click that
 * opens the dialog, because Driver's timer takes answers in order and uses Cancel once the queue
 * is empty. A row's first cell is a number given in load order, and the rest are name, id, address
 * and auto flag.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;
using static mixiRaku.Tests.Driver;

namespace mixiRaku.Tests
{
    public class ListJobTests
    {
        /// <summary>
        /// Ids are out of order (11, 33, 22), so sorting by Id gives an order that differs from
        /// file order.
        /// </summary>
        private static readonly string Three = "<Members>" + Member("Taro", "11", "Tokyo", "○")
            + Member("Hanako", "33", "Osaka", "×") + Member("Jiro", "22", "Kyoto", "○") + "</Members>";

        [Fact]
        public void OpenListsTheMembersAndSaveWritesTheChangesBack()
        {
            using (Driver d = new Driver())
            {
                // Saving stays disabled until a file has been opened.
                Assert.False(d.Get<ToolStripItem>("saveMenuItem").Enabled);
                string path = d.Open(Three);
                Assert.Equal(new[] { "0|Taro|11|Tokyo|○", "1|Hanako|33|Osaka|×", "2|Jiro|22|Kyoto|○" }, d.Rows());

                d.Type("Saburo", "44", "Nagoya", "×");
                d.Click("BtnEntryToolStrip");
                // Saving should write back to the opened path, so the reloaded XML has the three
                // loaded members plus Saburo.
                d.Click("saveMenuItem");
                XmlDocument saved = new XmlDocument();
                saved.Load(path);
                Assert.Equal(4, saved.SelectNodes("Members/Member").Count);
                Assert.Equal("Nagoya", saved.SelectSingleNode("Members/Member[Name='Saburo']/Adrs").InnerText);
                File.Delete(path);
            }
        }

        [Fact]
        public void RegisterUpdateAndDeleteChangeTheMembers()
        {
            using (Driver d = new Driver())
            {
                // The temp file is deleted at once, because this test never saves.
                File.Delete(d.Open("<Members />"));
                d.Type("Taro", "11", "Tokyo", "○");
                d.Click("BtnEntryToolStrip");
                d.Type("Jiro", "22", "Kyoto", "×");
                d.Click("BtnEntryToolStrip");
                Assert.Equal(new[] { "0|Taro|11|Tokyo|○", "1|Jiro|22|Kyoto|×" }, d.Rows());

                d.Get<ListView>("listView").Items[1].Selected = true;
                d.Type("Jiro", "23", "Nara", "○");
                d.Click("BtnUpdateToolStrip");
                Assert.Equal(new[] { "0|Taro|11|Tokyo|○", "1|Jiro|23|Nara|○" }, d.Rows());

                d.Get<ListView>("listView").Items[0].Selected = true;
                // Answering No to the confirmation must leave both rows in place.
                d.Answer(DialogResult.No);
                d.Click("BtnDeletetoolStrip");
                Assert.Equal(2, d.Rows().Length);
                d.Answer(DialogResult.Yes);
                d.Click("BtnDeletetoolStrip");
                Assert.Equal(new[] { "0|Jiro|23|Nara|○" }, d.Rows());
                // Shown[0] holds the first confirmation, the one answered No, so index 1 checks
                // that the second delete asked the same question.
                Assert.Equal("削除してもよろしいですか？", d.Shown[1]);
                Assert.Equal("", d.Get<TextBox>("TxtName").Text);

                // A search with no hits leaves no listed member to append beside.
                d.Get<TextBox>("TxtSearch").Text = "Nobody";
                // Entry is tested after an empty search because the search leaves no row for the
                // new member to follow; it must still get the next number, 1.
                d.Click("BtnSearchtoolStrip");
                d.Type("Saburo", "44", "Nagoya", "×");
                d.Click("BtnEntryToolStrip");
                Assert.Equal(new[] { "0|Jiro|23|Nara|○", "1|Saburo|44|Nagoya|×" }, d.Rows());
            }
        }

        [Fact]
        public void UpdateAndDeleteWithNothingSelectedOnlySaySo()
        {
            using (Driver d = new Driver())
            {
                File.Delete(d.Open(Three));
                d.Type("Other", "99", "Sapporo", "×");
                // Nothing is selected after opening, so each button shows the same notice, and one
                // OK is queued per notice.
                d.Answer(DialogResult.OK, DialogResult.OK);
                d.Click("BtnUpdateToolStrip");
                d.Click("BtnDeletetoolStrip");
                Assert.Equal(new[] { "選択しているデータがありません。", "選択しているデータがありません。" }, d.Shown);
                Assert.Equal(new[] { "0|Taro|11|Tokyo|○", "1|Hanako|33|Osaka|×", "2|Jiro|22|Kyoto|○" }, d.Rows());
            }
        }

        [Fact]
        public void SearchListsExactNameMatchesOrEveryoneWhenEmpty()
        {
            using (Driver d = new Driver())
            {
                // Apostrophes and double quotes in names check that search matches the text
                // exactly, and "Taro2" checks that a prefix alone does not match.
                File.Delete(d.Open("<Members>" + Member("Taro", "1", "", "○") + Member("Taro2", "2", "", "○")
                    + Member("O'Neil", "3", "", "×") + Member("Say \"O'k\"", "4", "", "×") + "</Members>"));
                TextBox search = d.Get<TextBox>("TxtSearch");
                foreach (string name in new[] { "Taro", "O'Neil", "Say \"O'k\"" })
                {
                    search.Text = name;
                    d.Click("BtnSearchtoolStrip");
                    // Cell 1 of a row is the name.
                    Assert.Equal(name, Assert.Single(d.Rows()).Split('|')[1]);
                }
                search.Text = "";
                d.Click("BtnSearchtoolStrip");
                Assert.Equal(4, d.Rows().Length);
            }
        }

        [Fact]
        public void ColumnClickSortsAndClickingAgainReversesAndSelectingFillsTheInputs()
        {
            using (Driver d = new Driver())
            {
                File.Delete(d.Open(Three));
                ListView list = d.Get<ListView>("listView");
                MethodInfo columnClick = typeof(FrmList).GetMethod("listView_ColumnClick", BindingFlags.NonPublic | BindingFlags.Instance);
                // ListView has no public method that raises ColumnClick, so the handler is invoked
                // by reflection. Column 2 is Id.
                columnClick.Invoke(d.Form, new object[] { list, new ColumnClickEventArgs(2) });
                // The first click sorts descending (33, 22, 11), and the second click reverses it
                // to ascending.
                Assert.Equal(new[] { "1|Hanako|33|Osaka|×", "2|Jiro|22|Kyoto|○", "0|Taro|11|Tokyo|○" }, d.Rows());
                columnClick.Invoke(d.Form, new object[] { list, new ColumnClickEventArgs(2) });
                Assert.Equal(new[] { "0|Taro|11|Tokyo|○", "2|Jiro|22|Kyoto|○", "1|Hanako|33|Osaka|×" }, d.Rows());

                // After sorting, index 2 is Hanako's row, which shows that the inputs follow the
                // selected item and not its load number.
                list.Items[2].Selected = true;
                Assert.Equal("Hanako|33|Osaka|×", d.Inputs());
            }
        }

        [Fact]
        public void CloseAsksAndStaysOpenOnNo()
        {
            using (Driver d = new Driver())
            {
                d.Answer(DialogResult.No);
                d.Click("clsMenuItem");
                Assert.Equal(new[] { "終了してもよろしいですか？" }, d.Shown);
                Assert.True(d.Form.Visible);
                d.Answer(DialogResult.Yes);
                d.Click("clsMenuItem");
                // Answering Yes closes the form, and closing the shown form disposes it.
                Assert.True(d.Form.IsDisposed);
            }
        }
    }
}
