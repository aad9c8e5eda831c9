/*
 * Checks SimpleDataPointFilterViewModel, which turns checked phrase items for reliability, purpose
 * flag and study result type into a clause. NewFilter fills the three item lists from IUCLID6
 * phrase groups. Check and Checked set and read items by their text. One test applies the built
 * clause to data points; the other rebuilds a filter from the saved clause and compares the two.
 */
using System.Collections.ObjectModel;
using System.Linq;
using RENDALOR.Toolbox.HTReaderWriter.IUCLID6;
using Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.Tools;
using Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.ViewModel;
using Xunit;

namespace IUCLIDImportWizard.Tests
{
    /// <summary>
    /// The simple data filter. Its phrase items arrive through the UI dispatcher, which does
    /// not run here, so each test adds the items it checks.
    /// </summary>
    public class SimpleDataFilterTests
    {
        private static SimpleDataPointFilterViewModel NewFilter()
        {
            var filter = new SimpleDataPointFilterViewModel();
            void Fill(ObservableCollection<CheckableStringItem> items, string phraseGroup)
            {
                // Obsolete phrases are left out, so only current phrase texts can be checked.
                foreach (var phrase in IUCLID6Templates.phrasegroupRevisionToPhrase[phraseGroup].Where(x => !x.IsObsolete))
                    items.Add(new CheckableStringItem(phrase.PhraseText));
            }
            Fill(filter.ReliabiltyItems, "A36 - v1.0");
            Fill(filter.PurposeFlagItems, "Y14-3 - v2.1");
            Fill(filter.StudyResultTypeItems, "Z05 - v3.0");
            return filter;
        }

        /// <summary>
        /// Texts that match no item are ignored without error.
        /// </summary>
        private static void Check(ObservableCollection<CheckableStringItem> items, params string[] texts)
        {
            foreach (var item in items.Where(x => texts.Contains(x.Text)))
                item.IsChecked = true;
        }

        /// <summary>
        /// Returns texts in list order, which is the phrase group's order, not the order they were
        /// checked in.
        /// </summary>
        private static string[] Checked(ObservableCollection<CheckableStringItem> items) => items.Where(x => x.IsChecked).Select(x => x.Text).ToArray();

        [Fact]
        public void CheckedItemsGiveTheClauseThatFiltersDataPoints()
        {
            var filter = NewFilter();
            Assert.False(filter.UseDataFilter);
            // Unchecking "all" is what lets the single checked items restrict the clause.
            filter.AllReliabiltyItemsChecked = false;
            filter.ImportReliabiltyIfNotSet = true;
            Check(filter.ReliabiltyItems, "1 (reliable without restriction)", "2 (reliable with restrictions)");
            filter.AllPurposeFlagItemsChecked = false;
            Check(filter.PurposeFlagItems, "key study");

            var clause = filter.Clause;

            // Changing the settings above has switched the filter on by this point.
            Assert.True(filter.UseDataFilter);
            // Reliability 2 is checked and the purpose flag is key study, so this point passes.
            Assert.True(TestRecords.DataPoint(null, ("Reliability", "2 (reliable with restrictions)"), ("Purpose flag", "key study")).ApplyClause(clause));
            // A point with no reliability at all passes, because ImportReliabiltyIfNotSet is true.
            Assert.True(TestRecords.DataPoint(null, ("Purpose flag", "key study")).ApplyClause(clause));
            Assert.False(TestRecords.DataPoint(null, ("Reliability", "3 (not reliable)"), ("Purpose flag", "key study")).ApplyClause(clause));
            // A point with no purpose flag fails, since nothing allows a missing purpose flag.
            Assert.False(TestRecords.DataPoint(null, ("Reliability", "2 (reliable with restrictions)")).ApplyClause(clause));

            filter.UseDataFilter = false;
            // With the filter off, the clause lets through even a point with no metadata.
            Assert.True(TestRecords.DataPoint(null).ApplyClause(filter.Clause));
        }

        [Fact]
        public void RestoredFilterChecksTheSameItemsIncludingOther()
        {
            var filter = NewFilter();
            filter.AllReliabiltyItemsChecked = false;
            Check(filter.ReliabiltyItems, "2 (reliable with restrictions)", "other:");
            filter.ImportReliabiltyIfNotSet = true;
            filter.AllStudyResultTypeItemsChecked = false;
            Check(filter.StudyResultTypeItems, "experimental study");

            // The restored filter must hold its phrase items first, because setting Clause checks
            // items that already exist.
            var restored = NewFilter();
            restored.Clause = BaseClauseViewModel.ReadFromString(filter.Clause.SaveToString());

            Assert.Equal(new[] { "2 (reliable with restrictions)", "other:" }, Checked(restored.ReliabiltyItems));
            Assert.Equal(new[] { "experimental study" }, Checked(restored.StudyResultTypeItems));
            Assert.Empty(Checked(restored.PurposeFlagItems));
            // The purpose flag was never restricted, so it comes back as all checked with no
            // single item checked.
            Assert.Equal((false, false, true), (restored.AllReliabiltyItemsChecked, restored.AllStudyResultTypeItemsChecked, restored.AllPurposeFlagItemsChecked));
            Assert.Equal((true, false), (restored.ImportReliabiltyIfNotSet, restored.ImportStudyResultTypeIfNotSet));
            // Saving the restored clause again gives the same text, so the round trip is stable.
            Assert.Equal(filter.Clause.SaveToString(), restored.Clause.SaveToString());
        }
    }
}
