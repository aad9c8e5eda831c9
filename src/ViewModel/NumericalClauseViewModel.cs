/*
 * A clause that compares a numeric metadata value using an operand, one or two bounds and a unit.
 * After the shared header it saves Value and AuxValue as 8-byte doubles, the operand as an int and
 * the unit as length-prefixed UTF-8, and loads them back in that order.
 */
using System;
using System.IO;
using System.Text;
using Toolbox.UI.WPF.Dialogs.QueryTool.Editors.ViewModels;

namespace Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.ViewModel
{
    public class NumericalClauseViewModel : BaseClauseViewModel
    {
        public const byte numericalClauseTypeID = 3;

        public override void LoadFromStream(MemoryStream MS)
        {
            using (BinaryReader br = new BinaryReader(MS, System.Text.Encoding.UTF8, true))
            {
                base.LoadFromStream(MS);
                // The field order here must match SaveToStream exactly, since nothing in the data
                // marks where each field starts.
                this.Value = br.ReadDouble();
                // AuxValue is NaN when no second bound was given; the NaN is saved and restored as
                // is.
                this.AuxValue = br.ReadDouble();
                this.Operand = (RENDALOR.SearchQueries.Parameter.ParameterOperand)br.ReadInt32();
                int strLenUnit = br.ReadInt32();
                // A length of 0 leaves Unit as it was, so a null or empty unit loads back as null.
                if (strLenUnit > 0)
                    this.Unit = Encoding.UTF8.GetString(br.ReadBytes(strLenUnit));
            }
        }

        public override void SaveToStream(MemoryStream MS)
        {
            using (BinaryWriter bw = new BinaryWriter(MS, System.Text.Encoding.UTF8, true))
            {
                base.SaveToStream(MS);
                bw.Write(Value);
                bw.Write(AuxValue);
                bw.Write((int)Operand);
                if (Unit == null)
                {
                    bw.Write(0);
                }
                else
                {
                    // Unit uses UTF-8 while MetadataName uses UTF-16, so the two length prefixes
                    // count bytes of different encodings.
                    byte[] strLabel = Encoding.UTF8.GetBytes(this.Unit);
                    bw.Write(strLabel.Length);
                    bw.Write(strLabel);
                }
            }
        }

        /// <summary>
        /// A strict clause starts with "must have value for [name] and ". The between operands
        /// show both bounds, for example "... 10 and 20 mg". Other operands show only Value. A null
        /// Unit leaves a trailing space.
        /// </summary>
        public override string ToString()
        {
            return (IsStrict ? "must have value for " + MetadataName + " and " : "") +
                    $"{this.MetadataName} {this.Operand.ToHumanReadable()} " +
                    (Operand is RENDALOR.SearchQueries.Parameter.ParameterOperand.BetweenExclusive or RENDALOR.SearchQueries.Parameter.ParameterOperand.BetweenInclusive
                    ? $"{this.Value} and {this.AuxValue}" 
                    : this.Value.ToString()) + " " + Unit;
        }

        public double Value { get; set; }
        public double AuxValue { get; set; }
        public string Unit { get; set; }
        public RENDALOR.SearchQueries.Parameter.ParameterOperand Operand { get; set; }

        public NumericalClauseViewModel(Action<BaseClauseViewModel> deleteAction, bool isStrict) : base(deleteAction, isStrict)
        {
        }

        /// <summary>
        /// Used by the loaders; it leaves the delete command null until something assigns it.
        /// </summary>
        public NumericalClauseViewModel()
        {
        }
    }
}
