/*
 * A clause that combines child clauses with AND, OR or NOT, so clauses form a tree. Its saved form
 * is the shared header, then the logic as an int and the child count, then each child as a 2-byte
 * type tag, a byte length and the child's own complete serialized form. Loading reads each child
 * into its own stream and loads it through the matching subclass, recursing for nested logical
 * clauses, so nesting has no fixed depth. ToString renders the tree in brackets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.ViewModel
{
    public class LogicalClauseViewModel : BaseClauseViewModel
    {
        public enum LogicalClauseType
        {
            AND,
            OR,
            NOT
        }

        public List<BaseClauseViewModel> _clauses = new List<BaseClauseViewModel>();
        public LogicalClauseType Logic { get; set; }

        /// <summary>
        /// The type byte of a logical clause, also its tag when it is another clause's child.
        /// </summary>
        public const byte logicalClauseTypeID = 1;

        /// <summary>
        /// Logical clauses are never strict, and the given list is kept as the same reference
        /// rather than copied.
        /// </summary>
        public LogicalClauseViewModel(LogicalClauseType logic, List<BaseClauseViewModel> clauses, Action<BaseClauseViewModel> deleteAction) : base(deleteAction, false)
        {
            _clauses = clauses;
            Logic = logic;
        }

        public LogicalClauseViewModel()
        {
        }

        public override void LoadFromStream(MemoryStream MS)
        {
            using (BinaryReader br = new BinaryReader(MS, System.Text.Encoding.UTF8, true))
            {
                base.LoadFromStream(MS);
                // Must come after base.LoadFromStream, which moves MS past the header; this reader
                // continues from that shared position.
                this.Logic = (LogicalClauseType)br.ReadInt32();
                int numOfSubClauses = br.ReadInt32();
                this._clauses = new List<BaseClauseViewModel>(numOfSubClauses);
                for (int i = 0; i < numOfSubClauses; i++)
                {
                    // The tag is 2 bytes wide, unlike the 1-byte type byte at the start of each
                    // child's own data.
                    ushort typeOfSubClause = br.ReadUInt16();
                    int lenOfSubStream = br.ReadInt32();
                    // Each child gets its own stream cut to its length, so a child that reads
                    // fewer bytes than it wrote cannot shift where the next sibling starts.
                    MemoryStream subStream = new MemoryStream(br.ReadBytes(lenOfSubStream));
                    switch (typeOfSubClause)
                    {
                        case logicalClauseTypeID:
                            {
                                LogicalClauseViewModel clause = new LogicalClauseViewModel();
                                clause.LoadFromStream(subStream);
                                _clauses.Add(clause);
                                break;
                            }
                        case NumericalClauseViewModel.numericalClauseTypeID:
                            {
                                NumericalClauseViewModel clause = new NumericalClauseViewModel();
                                clause.LoadFromStream(subStream);
                                _clauses.Add(clause);
                                break;
                            }
                        case TextClauseViewModel.textClauseTypeID:
                            {
                                TextClauseViewModel clause = new TextClauseViewModel();
                                clause.LoadFromStream(subStream);
                                _clauses.Add(clause);
                                break;
                            }
                        default:
                            // An unknown tag aborts the whole load.
                            throw new NotImplementedException("unrecognized clause type");
                    }
                }
            }
        }

        public override void SaveToStream(MemoryStream MS)
        {
            using (BinaryWriter bw = new BinaryWriter(MS, System.Text.Encoding.UTF8, true))
            {
                base.SaveToStream(MS);
                bw.Write((int)Logic);
                bw.Write(_clauses.Count);
                for (int i = 0; i < _clauses.Count; i++)
                {
                    ushort typeOfSubClause = _clauses[i] is LogicalClauseViewModel ? logicalClauseTypeID :
                                             _clauses[i] is TextClauseViewModel ? TextClauseViewModel.textClauseTypeID : NumericalClauseViewModel.numericalClauseTypeID;
                    bw.Write(typeOfSubClause);
                    // The child is written to a separate stream first so its byte length can be
                    // written before it.
                    MemoryStream subStream = new MemoryStream();
                    _clauses[i].SaveToStream(subStream);
                    subStream.Position = 0;
                    byte[] arrayOfBytes = subStream.ToArray();
                    bw.Write(arrayOfBytes.Length);
                    bw.Write(arrayOfBytes);
                }
            }
        }


        public override string ToString()
        {
            // NOT shows only its first child and throws InvalidOperationException when there are
            // none. AND and OR join all children: children A and B with OR give "[A OR B]", and no
            // children give "[]".
            return Logic == LogicalClauseType.NOT ? $" {LogicalClauseType.NOT} [{_clauses.First()}]" : "["+string.Join($" {Logic} ", _clauses)+"]";
        }
    }
}
