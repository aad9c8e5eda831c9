/*
 * Checks ApplyClause on data points built by TestRecords.DataPoint. That helper takes a numeric
 * value, or null, followed by metadata name and value pairs. Each test builds one or two points,
 * applies text, numerical or logical clause view models to them, and asserts whether each point
 * passes. Together the cases fix four rules: text matching is case-sensitive, a missing field or
 * value passes unless the clause is strict, units must match, and logical clauses combine the
 * results of their children.
 */
using RENDALOR.SearchQueries.Parameter;
using Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.Tools;
using Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.ViewModel;
using Xunit;
using static Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.ViewModel.TextClauseViewModel;

namespace IUCLIDImportWizard.Tests
{
    /// <summary>A data point is imported only when it meets the filter's clause.</summary>
    public class ClauseApplicationTests
    {
        /// <summary>
        /// Exact match on the full "1 (...)" reliability text. It fails on the first test's point,
        /// whose text is "2 (...)", and passes on the third test's point, which the logical cases
        /// rely on.
        /// </summary>
        private static readonly TextClauseViewModel Reliable =
            new TextClauseViewModel { MetadataName = "Reliability", Operand = StringMatchingOperand.ExactMatch, MetadataValue = "1 (reliable without restriction)" };

        /// <summary>
        /// With strict set, a data point that lacks the named field fails the clause; without it,
        /// such a point passes.
        /// </summary>
        private static TextClauseViewModel Text(string name, StringMatchingOperand operand, string value, bool strict = false) =>
            new TextClauseViewModel { MetadataName = name, Operand = operand, MetadataValue = value, IsStrict = strict };

        /// <summary>
        /// Every numerical clause tests the Temperature field. The aux value is the second bound of
        /// the Between operands, and NaN is passed where an operand needs only one bound.
        /// </summary>
        private static NumericalClauseViewModel Number(ParameterOperand operand, double value, double aux, string unit, bool strict = false) =>
            new NumericalClauseViewModel { MetadataName = "Temperature", Operand = operand, Value = value, AuxValue = aux, Unit = unit, IsStrict = strict };

        [Fact]
        public void TextClausesMatchPresentFieldsAndTreatMissingOnesByStrictness()
        {
            // This point has no numeric value and only a Reliability field, so the Species clauses
            // below exercise the missing-field rule.
            var dataPoint = TestRecords.DataPoint(null, ("Reliability", "2 (reliable with restrictions)"));

            Assert.True(dataPoint.ApplyClause(Text("Reliability", StringMatchingOperand.StartsWith, "2 (")));
            Assert.True(dataPoint.ApplyClause(Text("Reliability", StringMatchingOperand.Contains, "with restr")));
            // The only difference from the passing case above is the capital W, so Contains
            // compares case-sensitively.
            Assert.False(dataPoint.ApplyClause(Text("Reliability", StringMatchingOperand.Contains, "With restr")));
            Assert.False(dataPoint.ApplyClause(Reliable));
            // The point has no Species field: the clause passes when it is not strict and fails
            // when it is strict.
            Assert.True(dataPoint.ApplyClause(Text("Species", StringMatchingOperand.ExactMatch, "rat")));
            Assert.False(dataPoint.ApplyClause(Text("Species", StringMatchingOperand.ExactMatch, "rat", strict: true)));
        }

        [Fact]
        public void NumericalClausesCompareValueAndUnit()
        {
            var dataPoint = TestRecords.DataPoint(20, ("Reliability", "2 (reliable with restrictions)"));

            // The value 20 sits on the lower bound, so it passes the inclusive range 20 to 25 and
            // fails the exclusive one.
            Assert.True(dataPoint.ApplyClause(Number(ParameterOperand.BetweenInclusive, 20, 25, "°C")));
            Assert.False(dataPoint.ApplyClause(Number(ParameterOperand.BetweenExclusive, 20, 25, "°C")));
            // The same test, 20 > 10, fails with the unit K and passes with no unit. A differing
            // unit therefore rejects the point without conversion (20 °C is about 293 K, still
            // above 10), and a null unit skips the unit check.
            Assert.False(dataPoint.ApplyClause(Number(ParameterOperand.Greater, 10, double.NaN, "K")));
            Assert.True(dataPoint.ApplyClause(Number(ParameterOperand.Greater, 10, double.NaN, null)));

            // A point without a value passes any non-strict numerical clause, here less than 0,
            // and fails the strict one, as a missing text field does.
            var withoutValue = TestRecords.DataPoint(null);
            Assert.True(withoutValue.ApplyClause(Number(ParameterOperand.Less, 0, double.NaN, null)));
            Assert.False(withoutValue.ApplyClause(Number(ParameterOperand.Less, 0, double.NaN, null, strict: true)));
        }

        [Fact]
        public void LogicalClausesCombineTheirChildren()
        {
            var dataPoint = TestRecords.DataPoint(20, ("Reliability", "1 (reliable without restriction)"));
            var tooHot = Number(ParameterOperand.Greater, 30, double.NaN, "°C");
            // The helper fills the child list by adding straight to _clauses.
            LogicalClauseViewModel Logic(LogicalClauseViewModel.LogicalClauseType type, params BaseClauseViewModel[] clauses)
            {
                var clause = new LogicalClauseViewModel { Logic = type };
                clause._clauses.AddRange(clauses);
                return clause;
            }

            // With no children, AND passes and OR fails, the identity values of conjunction and
            // disjunction.
            Assert.True(dataPoint.ApplyClause(Logic(LogicalClauseViewModel.LogicalClauseType.AND)));
            Assert.False(dataPoint.ApplyClause(Logic(LogicalClauseViewModel.LogicalClauseType.OR)));
            // tooHot fails because 20 is not above 30. So AND fails even though Reliable passes,
            // OR passes on Reliable although tooHot comes first, and NOT of tooHot passes.
            Assert.False(dataPoint.ApplyClause(Logic(LogicalClauseViewModel.LogicalClauseType.AND, Reliable, tooHot)));
            Assert.True(dataPoint.ApplyClause(Logic(LogicalClauseViewModel.LogicalClauseType.OR, tooHot, Reliable)));
            Assert.True(dataPoint.ApplyClause(Logic(LogicalClauseViewModel.LogicalClauseType.NOT, tooHot)));
        }
    }
}
