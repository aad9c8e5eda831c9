using RENDALOR.SearchQueries.Parameter;
using Prism.Commands;
using System;
using System.IO;
using System.Text;
using Toolbox.UI.WPF.Dialogs.QueryTool.Editors.Converters;

namespace Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.ViewModel
{
    /// <summary>
    /// Numeric clause comparing a record value against Value (and AuxValue for two-bound operands),
    /// optionally restricted to a unit.
    /// </summary>
    public class NumericalClauseViewModel : BaseClauseViewModel
    {
        public const byte numericalClauseTypeID = 3;

        public string Unit { get; set; }
        public double Value;
        public double AuxValue;
        public ParameterOperand Operand;

        /// <summary>
        /// Field order must mirror SaveToStream: unit length, unit bytes, operand, Value, AuxValue.
        /// </summary>
        public override void LoadFromStream(MemoryStream MS)
        {
            base.LoadFromStream(MS);

            using (var BR = new BinaryReader(MS, Encoding.UTF8, true))
            {

                int unitLen = BR.ReadInt32();
                // A zero length means no unit was saved, so Unit keeps its current value instead
                // of becoming an empty string.
                if (unitLen > 0)
                {
                    byte[] strBytes = BR.ReadBytes(unitLen);
                    // Unit is stored as UTF-16 bytes, unlike the UTF-8 reader encoding; the byte
                    // count is read explicitly, so this stays consistent.
                    Unit = Encoding.Unicode.GetString(strBytes);
                }
                Operand = (ParameterOperand)BR.ReadInt32();
                Value = BR.ReadDouble();
                AuxValue = BR.ReadDouble();
            }
        }

        public override void SaveToStream(MemoryStream MS)
        {
            base.SaveToStream(MS);
            using (var BW = new BinaryWriter(MS, Encoding.UTF8, true))
            {
                // Null and empty units both write length 0 and load back without a unit.
                if (!String.IsNullOrEmpty(Unit))
                {
                    byte[] strBytes = Encoding.Unicode.GetBytes(Unit);
                    BW.Write(strBytes.Length);
                    BW.Write(strBytes);
                }
                else
                {
                    BW.Write(0);
                }

                BW.Write((int)Operand);
                BW.Write(Value);
                BW.Write(AuxValue);
            }
        }

        public NumericalClauseViewModel() : base()
        {

        }
        public NumericalClauseViewModel(Action<BaseClauseViewModel> deleteAction, bool isStrict) : base(deleteAction, isStrict)
        {

        }

        public override string ToString()
        {
            OperandTypeConverter conv = new OperandTypeConverter();
            string operand = (string)conv.Convert(Operand, typeof(string), null, null);

            string res = IsStrict ? "must have value for " + MetadataName + " and " : "";

            // Only the between operand shows AuxValue; e.g. Value 1 and AuxValue 5 read "X is
            // between 1 and 5 mg".
            if(operand == "between")
            {
                res += string.Format("{0} is between {1} and {2} {3}", MetadataName, Value, AuxValue, Unit );
            }
            else
            {
                res += string.Format("{0} {1} {2} {3}", MetadataName, operand, Value, Unit);
            }

            return res;
        }
    }
}
