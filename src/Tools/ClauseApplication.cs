/*
 * Decides whether one endpoint study record passes a filter tree of clause view models.
 * ApplyClause picks an evaluator by the clause's runtime type. Text and numerical leaves read the
 * record's metadata by MetadataName, while logical nodes call ApplyClause again on each child, so
 * trees of any depth are walked recursively. A leaf whose metadata entry is absent returns the
 * opposite of IsStrict, so a non-strict filter keeps records that never set the field.
 */
using System.Linq;
using RENDALOR.SearchQueries.Parameter;
using RENDALOR.Toolbox.CS.Declarations.Session.SessionAPIParameters.IUCLIDImport;
using Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.ViewModel;
using Toolbox.General.Data;
using Toolbox.General.Metadata;

namespace Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.Tools
{
    public static class ClauseApplication
    {
        /// <summary>
        /// The type tests run in this order, and a clause of any other type ends in
        /// NotSupportedException rather than a false result.
        /// </summary>
        public static bool ApplyClause(this IUCLIDImportEndpointStudyRecord dataPoint, BaseClauseViewModel clause)
        {
            if (clause is TextClauseViewModel textClause)
                return dataPoint.TextClauseApply(textClause);
            if (clause is NumericalClauseViewModel numericalClause)
                return dataPoint.NumericalClauseApply(numericalClause);
            if (clause is LogicalClauseViewModel logicalClause)
                return dataPoint.LogicalClauseApply(logicalClause);
            throw new System.NotSupportedException("Unsupported clause!");
        }

        public static bool TextClauseApply(this IUCLIDImportEndpointStudyRecord dataPoint, TextClauseViewModel clause)
        {
            if (!dataPoint.Metadata.Description.StringDescription.TryGetValue(clause.MetadataName, out IStringMetaData res))
            {
                // Example: a non-strict Reliability clause on a record with no Reliability entry
                // returns true, while a strict one returns false.
                return !clause.IsStrict;
            }
                
            switch (clause.Operand)
            {
                case TextClauseViewModel.StringMatchingOperand.StartsWith:
                    { return res.Value.StartsWith(clause.MetadataValue); }
                case TextClauseViewModel.StringMatchingOperand.Contains:
                    {
                        return res.Value.Contains(clause.MetadataValue);
                    }
                case TextClauseViewModel.StringMatchingOperand.ExactMatch:
                    {
                        return res.Value == clause.MetadataValue;
                    }
                default:
                    // This case is reached only when the operand is outside the three enum values,
                    // so AsString throws NotImplementedException before this message is built.
                    throw new System.NotSupportedException(string.Format("Unsupported operation: {0}!", TextClauseViewModel.AsString(clause.Operand)));
            }
        }

        public static bool NumericalClauseApply(this IUCLIDImportEndpointStudyRecord dataPoint, NumericalClauseViewModel clause)
        {
            // A missing entry, a null entry and an entry without a number are all treated as
            // unset.
            if (!dataPoint.Metadata.Description.ValueDescription.TryGetValue(clause.MetadataName, out IDataMetaData data) || data == null || !data.Value.HasValue)
            {
                return !clause.IsStrict;
            }

            // Both the comparison and the unit must pass. An empty Unit on the clause accepts any
            // unit; otherwise the unit's text must equal it exactly.
            return SearchParameterQuery.Accept(data.Value.Value, clause.Operand, clause.Value, clause.AuxValue)
                && (string.IsNullOrEmpty(clause.Unit) || data.Unit.Unit.ToString() == clause.Unit);
        }

        public static bool LogicalClauseApply(this IUCLIDImportEndpointStudyRecord dataPoint, LogicalClauseViewModel clause)
        {
            switch (clause.Logic)
            {
                case LogicalClauseViewModel.LogicalClauseType.AND:
                    {
                        // Stops at the first failing child, and an AND with no children returns
                        // true.
                        foreach (var cl in clause._clauses)
                        {
                            if (!dataPoint.ApplyClause(cl))
                                return false;
                        }
                        return true;
                    }
                case LogicalClauseViewModel.LogicalClauseType.OR:
                    {
                        // Stops at the first passing child, and an OR with no children returns
                        // false.
                        foreach (var cl in clause._clauses)
                        {
                            if (dataPoint.ApplyClause(cl))
                                return true;
                        }
                        return false;
                    }
                case LogicalClauseViewModel.LogicalClauseType.NOT:
                    // Only the first child is negated. Later children are ignored, and an empty
                    // list makes First throw InvalidOperationException.
                    return !dataPoint.ApplyClause(clause._clauses.First());
                default:
                    throw new System.NotSupportedException("Unsupported clause!");
            }
        }
    }
}
