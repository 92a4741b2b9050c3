/*
 * Checks how a template's rules cut lines into a tree of sections and lines. Each test calls Cut,
 * which writes the rules into a template, pastes the lines as a fragment named a.log and returns
 * the one file built from them. The tests then check the file's children, source lines, captured
 * values and highlights. The last two tests check the value table, column reordering and composite
 * strings.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace TextUtils.Tests
{
    public class CuttingTests : TempFolder
    {
        [Fact]
        public void CutsSectionsByStartAndEndWithTheFirstRuleWinning()
        {
            // Each line is checked against the rules in order. "loose" and "after" match no Start
            // and stay lines. "BEGIN x" opens a section that runs up to and including "END".
            // "2024-01-01 ERROR boom" matches both digit rules, and the dated rule, written
            // earlier, takes it. "  detail" matches nothing and joins the open dated section.
            dFile file = Cut(
                "<Section Start=\"^BEGIN\" End=\"^END\"><Section Start=\"^  sub\"/></Section>" +
                "<Section Start=\"^\\d{4}-\"><Value Pattern=\"^(?&lt;Date&gt;\\S+)\"/></Section>" +
                "<Section Start=\"^\\d\"/>" +
                "<Highlight Pattern=\"ERROR\" Priority=\"3\" Key=\"Level\"/>",
                "loose", "BEGIN x", "  sub one", "  body", "END", "after", "2024-01-01 ERROR boom", "  detail", "2024-01-02 ok");

            // A top-level child is named after its first line.
            Assert.Equal(new[] { "loose", "BEGIN x", "after", "2024-01-01 ERROR boom", "2024-01-02 ok" }, file.Children.Select(c => c.Name));
            Assert.Equal(new[] { typeof(dLine), typeof(dSection), typeof(dLine), typeof(dSection), typeof(dSection) }, file.Children.Select(c => c.GetType()));

            dElement begin = file.Children[1];
            // The matching End line belongs to the section it closes.
            Assert.Equal(new[] { "BEGIN x", "  sub one", "  body", "END" }, begin.Source);
            // The start line itself is kept as the first child line. The nested "  sub" section
            // has no End, so it runs on to the end of its parent.
            Assert.IsType<dLine>(begin.Children[0]);
            dSection sub = Assert.IsType<dSection>(begin.Children[1]);
            Assert.Equal(new[] { "  sub one", "  body", "END" }, sub.Children.Select(c => c.Name));

            dElement dated = file.Children[3];
            // The named group Date captures the text up to the first space.
            Assert.Equal("2024-01-01", Assert.Single(dated.Values).Value);
            // The highlight sits on the line containing ERROR, not on the section or on "
            // detail". GetAllHighlights gathers exactly that one highlight from the whole file.
            Assert.IsType<iHighlightRule>(Assert.Single(dated.Children[0].Highlights));
            Assert.Empty(dated.Children[1].Highlights);
            Assert.Single(file.GetAllHighlights());

            // The last line opens a section that holds only its own start line, so the section and
            // its child have the same name.
            dElement single = file.Children[4];
            Assert.Equal(single.Name, Assert.IsType<dLine>(Assert.Single(single.Children)).Name);
        }

        [Fact]
        public void AnEndOnTheStartLineMakesAOneLineSection()
        {
            // An End that matches the start line closes the section at once, so "two" stays a
            // plain line.
            dFile file = Cut("<Section Start=\"^ONE\" End=\"^ONE\"/>", "ONE", "two");
            Assert.Equal(new[] { "ONE" }, file.Children[0].Source);
            Assert.IsType<dLine>(file.Children[1]);
        }

        [Fact]
        public void AHiddenSectionStandsAsideForItsChildren()
        {
            // For the hidden section A, its own children are shown in its place: the line "A" and
            // the section "B". The file itself is its own visible data.
            dFile file = Cut("<Section Start=\"^A\" Visible=\"false\"><Section Start=\"^B\"/></Section>", "A", "B", "b");
            List<dElement> visible = file.Children.SelectMany(c => c.GetVisibleData()).ToList();

            Assert.Equal(new[] { "A", "B" }, visible.Select(v => v.Name));
            Assert.Equal(new[] { typeof(dLine), typeof(dSection) }, visible.Select(v => v.GetType()));
            Assert.Equal(new[] { file }, file.GetVisibleData());
        }

        [Fact]
        public void ValuesMakeATableWithAColumnForEachName()
        {
            dFile file = Cut(
                "<Value Pattern=\"^(?&lt;Host&gt;\\w+):\"/>" +
                "<Section Start=\"^\\d\"><Value Pattern=\"^(?&lt;Id&gt;\\d+) (?&lt;Level&gt;\\w+)\"/><Value Pattern=\"(?&lt;Level&gt;x+)\"/></Section>",
                "srv:", "1 warn xx", "2 info");
            // The Host value comes from the file-level rule, and Id and Level come from the
            // section rule. A header that occurs twice gets only one column.
            DataTable table = file.ValuesToDatatable();

            Assert.Equal(new[] { "Host", "Id", "Level" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.All(table.Columns.Cast<DataColumn>(), c => Assert.Equal(typeof(dValue), c.DataType));
            Assert.Equal(3, table.Rows.Count);
            Assert.Equal("srv", table.Rows[0]["Host"].ToString());
            // "1 warn xx" matches Level twice, and the cell keeps "warn", the first match. Cells
            // hold dValue objects whose ToString gives the text.
            Assert.Equal("warn", ((dValue)table.Rows[1]["Level"]).Value);
            Assert.Equal("info", table.Rows[2]["Level"].ToString());
            // GetAllValues keeps every match in order, including the second Level "xx".
            Assert.Equal(new[] { "srv", "1", "warn", "xx", "2", "info" }, file.GetAllValues().Select(v => v.Value));

            Assert.Equal(new[] { "Host", "Id", "Level", "Level" }, file.Rules.SelectMany(r => r.GetAllValueHeaders()));
            // "Missing" is not a column and is ignored. "Level" and "Host" move to the front in
            // the order given, and "Id" follows.
            Miscs.DT_ReorderColumns(table, new List<string> { "Level", "Missing", "Host" });
            Assert.Equal(new[] { "Level", "Host", "Id" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        }

        [Fact]
        public void ACompositeTakesValuesAndTheCounter()
        {
            // With true, lookups ignore case, so {Level} finds the first entry, "level". The copy
            // made with false below is case-sensitive and finds only the exact "Level".
            var values = new dValues(new[] { new dValue("Date", "d1"), new dValue("level", "ERR"), new dValue("Level", "second") }, true);
            int counter = 5;

            // Each {#} inserts the counter and then increments it, giving 5 and then 6 and leaving
            // 7. {None} has no value and becomes empty. The doubled backslash passes through
            // unchanged.
            Assert.Equal(@"d1\\ERR-5--6", CompositeString.Parse(@"{Date}\\{Level}-{#}-{None}-{#}", values, ref counter));
            Assert.Equal(7, counter);
            Assert.Equal("second", new dValues(values, false)["Level"].Value);
            Assert.Null(new dValues(values, false)["LEVEL"]);
        }
    }
}
