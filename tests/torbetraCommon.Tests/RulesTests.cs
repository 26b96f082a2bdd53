/*
 * Tests of the standard file name built from the AnketaReportNaming.xml mapping and
 * FileNameDateTimeStampFormatter, and of how MetaConrol and MetaGrid clones are bound and
 * numbered. The file-name test finds the report's date control by the name the mapping gives and
 * formats it with the mapping's mask.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torbetra.Common.ControlModel;
using torbetra.Common.Mediator.ReportFileNaming;
using Xunit;

namespace torbetra.Common.Tests
{
    public class RulesTests
    {
        [Fact]
        public void StandardFileNameComesFromAnketaReportNaming()
        {
            var report = SampleModel.Filled();
            // The mapping file is read from the test's output folder.
            var mapping = Mediator.ReportFileNaming.Utils.UploadDocument(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AnketaReportNaming.xml"));
            var entry = mapping.ReportList.Single(c => c.ModelType == report.Name);

            BaseControl dateControl = ReportUtils.GetControlByName(report, entry.ElementReportDate);
            // The mask is wrapped as "{0:mask}", so the formatter gets the whole mask as its
            // format together with the date control.
            string name = string.Format(new FileNameDateTimeStampFormatter(), "{0:" + entry.FileName + "}", dateControl);

            Assert.Equal("ОтчетПример_30.09.2026", name);
            Assert.Equal("Zadacha_28", entry.TaskID);
        }

        [Fact]
        public void FileNameFormatterPutsTheDateIntoTheFirstMask()
        {
            var f = new FileNameDateTimeStampFormatter();
            var date = new DateTime(2026, 3, 31);
            // Only the first date pattern in the mask is filled in, and lower-case mm is read as
            // the month.
            Assert.Equal("А_31.03.2026", string.Format(f, "{0:А_dd.mm.yyyy_Б}", date));
            Assert.Equal("А_03.2026", string.Format(f, "{0:А_MM.YYYY}", date));
            Assert.Equal("А_2026", string.Format(f, "{0:А_YYYY}", date));
            // A mask with no date pattern gives the date alone.
            Assert.Equal("31.03.2026", string.Format(f, "{0:А}", date));
            // Text made of digits loses its leading zeros, other text is kept, and null gives an
            // empty string.
            Assert.Equal("7", string.Format(f, "{0:А}", "007"));
            Assert.Equal("текст", string.Format(f, "{0:А}", "текст"));
            Assert.Equal("", string.Format(f, "{0:А}", (object)null));
        }

        [Fact]
        public void MetaConrolCloneRebindsToItsControlAndCopiesChildren()
        {
            var report = SampleModel.Load();
            report.InitSouceMetaControlHandler();
            var block = report.Get<MetaConrol>("БлокЭмитента");

            var copy = (MetaConrol)block.Clone();

            Assert.Same(report.Get<SimpleEdit>("ЯвляетсяЭмитентом"), copy.ListControl);
            // The list control's Tag holds every MetaConrol bound to it, so the clone is added
            // there next to the original.
            var bound = (IList<MetaConrol>)copy.ListControl.Tag;
            Assert.Contains(block, bound);
            Assert.Contains(copy, bound);
            Assert.NotSame(block.Children[0], copy.Children[0]);
            Assert.Same(copy, copy.Children[0].Parent);
            copy.Items.Add("x");
            Assert.DoesNotContain("x", block.Items.Cast<string>());

            // Because both are bound to the same control, setting its value makes both blocks
            // visible.
            copy.ListControl.EditValue = true;
            Assert.True(block.Visible);
            Assert.True(copy.Visible);
        }

        [Fact]
        public void MetaGridCloneNumbersItsNameAndCopiesTables()
        {
            var report = SampleModel.Load();
            var meta = report.Get<MetaGrid>("СоставнаяТаблица");

            var first = (MetaGrid)meta.Clone();
            meta.Parent.AddChildren(first, report);
            // The clone's number counts up, so the second clone, made after the first was added to
            // the parent, gets R2.
            var second = (MetaGrid)meta.Clone();

            Assert.Equal("СоставнаяТаблицаR1", first.Name);
            Assert.Equal("СоставнаяТаблицаR1", first.SerializingTag);
            Assert.Equal("СоставнаяТаблицаR2", second.Name);
            Assert.Equal(2, first.Tables.Count);
            var table = (Grid)first.Tables[0];
            Assert.NotSame(meta.Tables[0], table);
            // The tables are deep copies: each copied table points to the new meta grid, and its
            // cells point to the copied table, not the original.
            Assert.Same(first, table.metagrid);
            Assert.Same(table, table.Rows[0].Cells[0].Grid);
            Assert.NotSame(((Grid)meta.Tables[0]).Rows[0].Cells[0], table.Rows[0].Cells[0]);
        }
    }
}
