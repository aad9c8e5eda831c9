/*
 * Holds a simple import filter over three phrase fields (reliability, study result type and
 * purpose flag) and converts it to and from a clause tree. The constructor loads each field's
 * current phrases on a background task and fills the checkable item lists on the UI thread. The
 * Clause getter builds an AND of one OR group per field whose "all items" flag is off, and the
 * setter reads such a tree back by field name into checked items and flags. Each "import if not
 * set" flag sets the strictness of its field's text clauses, which decides whether records lacking
 * that field pass.
 */
using RENDALOR.Toolbox.HTReaderWriter.IUCLID6;
using RENDALOR.Toolbox.HTReaderWriter.IUCLID6Tools;
using Prism.Commands;
using Prism.Mvvm;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.ViewModel
{
    public class SimpleDataPointFilterViewModel : BindableBase
    {
        /// <summary>
        /// These are static, so every instance shares them, and each construction overwrites them
        /// from its background task.
        /// </summary>
        public static List<string> rel;
        public static List<string> purpose;
        public static List<string> studyResultFlag;

        /// <summary>
        /// Filled asynchronously by the constructor; each item's IsChecked decides which phrases
        /// the filter accepts.
        /// </summary>
        public ObservableCollection<CheckableStringItem> ReliabiltyItems { get; set; } = new ObservableCollection<CheckableStringItem>();
        public ObservableCollection<CheckableStringItem> PurposeFlagItems { get; set; } = new ObservableCollection<CheckableStringItem>();
        public ObservableCollection<CheckableStringItem> StudyResultTypeItems { get; set; } = new ObservableCollection<CheckableStringItem>();

        #region notifyproperties
        /// <summary>
        /// False by default, so clauses built for this field are strict and records without the
        /// field are rejected.
        /// </summary>
        private bool _importReliabiltyIfNotSet = false;
        public bool ImportReliabiltyIfNotSet
        {
            get => _importReliabiltyIfNotSet;
            set
            {
                _importReliabiltyIfNotSet = value;
                RaisePropertyChanged(nameof(ImportReliabiltyIfNotSet));
            }
        }

        private bool _importPurposeFlagIfNotSet = false;
        public bool ImportPurposeFlagIfNotSet
        {
            get => _importPurposeFlagIfNotSet;
            set
            {
                _importPurposeFlagIfNotSet = value;
                RaisePropertyChanged(nameof(ImportPurposeFlagIfNotSet));
            }
        }

        private bool _importStudyResultTypeIfNotSet = false;
        public bool ImportStudyResultTypeIfNotSet
        {
            get => _importStudyResultTypeIfNotSet;
            set
            {
                _importStudyResultTypeIfNotSet = value;
                RaisePropertyChanged(nameof(ImportStudyResultTypeIfNotSet));
            }
        }

        /// <summary>
        /// True by default, so the field is not filtered until the user clears this flag; while it
        /// is set, the Clause getter skips this field's items.
        /// </summary>
        private bool _allReliabiltyItems = true;
        public bool AllReliabiltyItemsChecked
        {
            get => _allReliabiltyItems;
            set
            {
                _allReliabiltyItems = value;
                RaisePropertyChanged(nameof(AllReliabiltyItemsChecked));
            }
        }

        private bool _allPurposeFlagItems = true;
        public bool AllPurposeFlagItemsChecked
        {
            get => _allPurposeFlagItems;
            set
            {
                _allPurposeFlagItems = value;
                RaisePropertyChanged(nameof(AllPurposeFlagItemsChecked));
            }
        }

        private bool _allStudyResultTypeItems = true;
        public bool AllStudyResultTypeItemsChecked
        {
            get => _allStudyResultTypeItems;
            set
            {
                _allStudyResultTypeItems = value;
                RaisePropertyChanged(nameof(AllStudyResultTypeItemsChecked));
            }
        }

        #endregion

        public SimpleDataPointFilterViewModel()
        {
            {
                Dispatcher uiDispatcher = Dispatcher.CurrentDispatcher;
                // The phrase lookup runs off the UI thread, and items appear only when the
                // continuation runs. Until then the lists are empty, and the Clause setter can
                // only check items already present.
                Task.Run(() =>  
                { 
                    //first time "clicked", load phrase texts to items 
                    rel = new List<string>(IUCLID6Templates.phrasegroupRevisionToPhrase["A36 - v1.0"].Where(x => !x.IsObsolete).Select(x => x.PhraseText));
                    purpose = new List<string>(IUCLID6Templates.phrasegroupRevisionToPhrase["Y14-3 - v2.1"].Where(x => !x.IsObsolete).Select(x => x.PhraseText));
                    studyResultFlag = new List<string>(IUCLID6Templates.phrasegroupRevisionToPhrase["Z05 - v3.0"].Where(x => !x.IsObsolete).Select(x => x.PhraseText));
                    return null;
                }).ContinueWith((lst) =>
                {
                    // Items are added through the dispatcher captured in the constructor, so the
                    // bound collections change on the UI thread.
                    uiDispatcher.Invoke(() =>
                    {
                        foreach (string reliability in rel)
                        {
                            ReliabiltyItems.Add(new CheckableStringItem(reliability));
                        }
                        foreach (string studyResult in studyResultFlag)
                        {
                            StudyResultTypeItems.Add(new CheckableStringItem(studyResult));
                        }
                        foreach (string purposeFlag in purpose)
                        {
                            PurposeFlagItems.Add(new CheckableStringItem(purposeFlag));
                        }
                    });

                });
            }
        }

        /// <summary>
        /// A text child checks the item with its value; a nested logical clause, as built for
        /// "other:" values, checks the "other:" item.
        /// </summary>
        public static void SetCheckedClauses(ObservableCollection<CheckableStringItem> lst, LogicalClauseViewModel clause)
        {
            HashSet<string> metadataVals = new HashSet<string>(
                clause._clauses
                .OfType<TextClauseViewModel>()
                .Select(x => x.MetadataValue));
            bool otherChecked = clause._clauses.Any(x => x is LogicalClauseViewModel);
            foreach (var it in lst)
            {
                // Every other: item builds the same nested group, so checking any one of them
                // restores as all other: items checked.
                it.IsChecked = metadataVals.Contains(it.Text) || (otherChecked && it.Text.StartsWith("other:"));
            }
        }

        /// <summary>
        /// Example: for metadataName "Purpose flag" with items A and "other: x" checked, the result
        /// is OR[Purpose flag is exact A, OR[contains "Other Purpose flag", is exact "Other"]].
        /// With nothing checked, the group has no children and rejects every record.
        /// </summary>
        public static LogicalClauseViewModel ClauseFromList(string metadataName, ObservableCollection<CheckableStringItem> lst,  bool isStrict)
        {
            LogicalClauseViewModel result = new LogicalClauseViewModel()
            {
                Logic = LogicalClauseViewModel.LogicalClauseType.OR
            };

            // Only checked items produce children, and they are added in list order.
            foreach(var val in lst.Where(x => x.IsChecked).Select(x => x.Text))
            {
                // The item's own text is not matched. The record passes when its value contains
                // "Other " followed by the field name, or is exactly "Other".
                if (val.StartsWith("other:"))
                {
                    LogicalClauseViewModel otherContains = new LogicalClauseViewModel(){Logic = LogicalClauseViewModel.LogicalClauseType.OR };
                    otherContains._clauses.Add(new TextClauseViewModel()
                    {
                        MetadataName = metadataName,
                        Operand = TextClauseViewModel.StringMatchingOperand.Contains,
                        MetadataValue = "Other " + metadataName,
                        IsStrict = isStrict
                    });
                    otherContains._clauses.Add(new TextClauseViewModel()
                    {
                        MetadataName = metadataName,
                        Operand = TextClauseViewModel.StringMatchingOperand.ExactMatch,
                        MetadataValue = "Other",
                        IsStrict = isStrict
                    });
                    result._clauses.Add(otherContains);
                }
                else
                {
                    result._clauses.Add(new TextClauseViewModel()
                    {
                        MetadataName = metadataName,
                        Operand = TextClauseViewModel.StringMatchingOperand.ExactMatch,
                        MetadataValue = val,
                        IsStrict = isStrict
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Searches depth-first and returns the first non-empty name, the group's own before its
        /// children's, or null if none is found. Groups from ClauseFromList set no name of their
        /// own, so the field of their first leaf is found.
        /// </summary>
        public static string MetadataNameInDepth(BaseClauseViewModel clause)
        {
            if (!string.IsNullOrEmpty(clause.MetadataName))
                return clause.MetadataName;
            if (clause is LogicalClauseViewModel logicalClause)
            {
                foreach(var cl in logicalClause._clauses)
                {
                    string key = MetadataNameInDepth(cl);
                    if (!string.IsNullOrEmpty(key))
                        return key;

                }
            }

            return null;
        }

        /// <summary>
        /// A group is strict when all its leaves are; ClauseFromList gives them one strictness.
        /// </summary>
        public static bool IsStrictInDepth(BaseClauseViewModel clause)
        {
            LogicalClauseViewModel group = clause as LogicalClauseViewModel;
            // A leaf reports its own flag, and an empty group counts as strict because All over no
            // items is true.
            return group == null ? clause.IsStrict : group._clauses.All(IsStrictInDepth);
        }

        public BaseClauseViewModel Clause
        {
            get {
                LogicalClauseViewModel result = new LogicalClauseViewModel()
                {
                    Logic = LogicalClauseViewModel.LogicalClauseType.AND
                };

                // A field adds its group only when not every item is accepted, and its strictness
                // is the inverse of that field's import-if-not-set flag.
                if (!AllReliabiltyItemsChecked)
                {
                    var clause = ClauseFromList("Reliability", ReliabiltyItems, !ImportReliabiltyIfNotSet);
                    result._clauses.Add(clause);
                }
                if (!AllStudyResultTypeItemsChecked)
                {
                    var clause = ClauseFromList("Study result type", StudyResultTypeItems, !ImportStudyResultTypeIfNotSet);
                    result._clauses.Add(clause);
                }
                if (!AllPurposeFlagItemsChecked)
                {
                    var clause = ClauseFromList("Purpose flag", PurposeFlagItems, !ImportPurposeFlagIfNotSet);
                    result._clauses.Add(clause);
                }
                // With all three flags on, the AND has no children and accepts every record.
                return result;
            }
            set {
                // Groups are matched by field name, not position; a missing group means all items
                // of that field are accepted. A restored group's strictness gives back its
                // "import if not set" choice.
                LogicalClauseViewModel logClause = value as LogicalClauseViewModel;

                // This local rel hides the static rel list inside the setter. The as cast turns a
                // match that is a single text clause rather than a group into null, so that field
                // is treated as unfiltered.
                LogicalClauseViewModel rel = logClause._clauses.FirstOrDefault(x => MetadataNameInDepth(x) == "Reliability") as LogicalClauseViewModel;
                LogicalClauseViewModel studyresult = logClause._clauses.FirstOrDefault(x => MetadataNameInDepth(x) == "Study result type") as LogicalClauseViewModel;
                LogicalClauseViewModel purposeFlag = logClause._clauses.FirstOrDefault(x => MetadataNameInDepth(x) == "Purpose flag") as LogicalClauseViewModel;

                if (rel != null)
                {
                    SetCheckedClauses(ReliabiltyItems, rel);
                    ImportReliabiltyIfNotSet = !IsStrictInDepth(rel);
                }

                // When the group is absent, the items keep their previous checks, but they are
                // ignored because the flag marks all items as accepted.
                AllReliabiltyItemsChecked = rel == null;

                if (studyresult != null)
                {
                    SetCheckedClauses(StudyResultTypeItems, studyresult);
                    ImportStudyResultTypeIfNotSet = !IsStrictInDepth(studyresult);
                }

                AllStudyResultTypeItemsChecked = studyresult == null;

                if (purposeFlag != null)
                {
                    SetCheckedClauses(PurposeFlagItems, purposeFlag);
                    ImportPurposeFlagIfNotSet = !IsStrictInDepth(purposeFlag);
                }

                AllPurposeFlagItemsChecked = purposeFlag == null;

                // The flag setters raise only their own names, so this tells bindings that the
                // clause as a whole changed.
                RaisePropertyChanged(nameof(Clause));
            }
        }

        /// <summary>
        /// True when any field filters. Setting false resets all three fields to accept every item,
        /// and setting true changes nothing.
        /// </summary>
        public bool UseDataFilter { get => !AllPurposeFlagItemsChecked || !AllStudyResultTypeItemsChecked || !AllReliabiltyItemsChecked;
            set
            {
                if (!value)
                {
                    AllPurposeFlagItemsChecked = true;
                    AllStudyResultTypeItemsChecked = true;
                    AllReliabiltyItemsChecked = true;
                }
            }
        }

        private bool _combineStructureAndESRImport = false;
        public bool CombineStructureAndESRImport
        {
            get => _combineStructureAndESRImport;
            set
            {
                _combineStructureAndESRImport = value;
                RaisePropertyChanged(nameof(CombineStructureAndESRImport));
            }
        }

        /// <summary>
        /// Derived on each read from CombineStructureAndESRImport.
        /// </summary>
        public bool DontImportData { get => !CombineStructureAndESRImport; }
    }
}
