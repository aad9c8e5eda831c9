/*
 * A filter leaf that matches one named string metadata field by prefix, substring or exact value,
 * and writes itself to a binary stream after the base clause fields.
 */
using System;
using System.IO;
using System.Text;

namespace Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.ViewModel
{
    public class TextClauseViewModel : BaseClauseViewModel
    {
        public const byte textClauseTypeID = 2;
        public enum StringMatchingOperand { StartsWith, Contains, ExactMatch }


        public string MetadataValue;
        /// <summary>
        /// Saved as its int value (StartsWith 0, Contains 1, ExactMatch 2), so reordering the enum
        /// changes the meaning of stored filters.
        /// </summary>
        public StringMatchingOperand Operand;

        public TextClauseViewModel() : base()
        {

        }

        public TextClauseViewModel(Action<BaseClauseViewModel> deleteAction, bool isStrict) : base(deleteAction, isStrict)
        {

        }

        public override void LoadFromStream(MemoryStream MS)
        {
            base.LoadFromStream(MS);
            // leaveOpen is true so the stream stays usable for the clauses that follow, and the
            // reads must mirror the order of SaveToStream exactly.
            using (var BR = new BinaryReader(MS, Encoding.UTF8, true))
            {
                int len = BR.ReadInt32();
                byte[] strByte = BR.ReadBytes(len);
                MetadataValue = Encoding.Unicode.GetString(strByte);
                // The int is cast without a range check, so an unknown value surfaces only when
                // AsString or ApplyClause reaches its default case.
                Operand = (StringMatchingOperand)BR.ReadInt32();
            }
        }

        public override void SaveToStream(MemoryStream MS)
        {
            base.SaveToStream(MS);
            using (var BW = new BinaryWriter(MS, Encoding.UTF8, true))
            {
                // The value is stored as UTF-16 bytes after its byte count; for example, "Other"
                // is written as 10 followed by 10 bytes. A null value makes GetBytes throw.
                byte[] strByte = Encoding.Unicode.GetBytes(MetadataValue);
                BW.Write(strByte.Length);
                BW.Write(strByte);
                BW.Write((int)Operand);
            }
        }

        public static string AsString(StringMatchingOperand op)
        {
            switch (op)
            {
                case StringMatchingOperand.StartsWith: return "starts with";
                case StringMatchingOperand.Contains: return "contains";
                case StringMatchingOperand.ExactMatch: return "is exact";
                default: throw new NotImplementedException(string.Format("Unsupported operation {0}", op));
            }
        }

        public override string ToString()
        {
            // Example: a strict Reliability clause that is exact "A" reads: must have value for
            // Reliability and Reliability is exact "A".
            string result = IsStrict ? "must have value for " + MetadataName + " and "  : "";
            result+=(MetadataName + " " + AsString(Operand) + " \"" + MetadataValue + "\"");

            return result;
        }
    }
}
