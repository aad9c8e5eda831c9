/*
 * Checks that filter clauses survive SaveToString and ReadFromString, and that the reader rejects
 * clause tags it does not know. The round trip is judged by DisplayString, which shows every field
 * of every nested clause.
 */
using System;
using System.IO;
using Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.ViewModel;
using RENDALOR.SearchQueries.Parameter;
using Xunit;

namespace IUCLIDImportWizard.Tests
{
    /// <summary>Filters are stored in a database's metadata as SaveToString text.</summary>
    public class FilterEncodingTests
    {
        [Fact]
        public void NestedClauseOfEveryKindSurvivesEncoding()
        {
            var text = new TextClauseViewModel { MetadataName = "Species", Operand = TextClauseViewModel.StringMatchingOperand.Contains, MetadataValue = "rat", IsStrict = true };
            var number = new NumericalClauseViewModel { MetadataName = "Temperature", Operand = ParameterOperand.BetweenInclusive, Value = 15, AuxValue = 25, Unit = "°C", IsStrict = true };
            var unitless = new NumericalClauseViewModel { MetadataName = "pH", Operand = ParameterOperand.Less, Value = 7 };
            var not = new LogicalClauseViewModel { Logic = LogicalClauseViewModel.LogicalClauseType.NOT };
            // An empty MetadataValue must come back as "" in the restored clause.
            not._clauses.Add(new TextClauseViewModel { MetadataName = "Reliability", Operand = TextClauseViewModel.StringMatchingOperand.ExactMatch, MetadataValue = "" });
            var or = new LogicalClauseViewModel { Logic = LogicalClauseViewModel.LogicalClauseType.OR };
            or._clauses.AddRange(new BaseClauseViewModel[] { text, number, unitless });
            var and = new LogicalClauseViewModel { Logic = LogicalClauseViewModel.LogicalClauseType.AND };
            and._clauses.AddRange(new BaseClauseViewModel[] { or, not });

            // The root comes back as a logical clause, so the whole tree was read back.
            var restored = (LogicalClauseViewModel)BaseClauseViewModel.ReadFromString(and.SaveToString());

            // Strict clauses show a "must have value for" prefix and the unitless pH clause does
            // not. The double space before NOT is part of the display format and must match
            // exactly.
            Assert.Equal("[[must have value for Species and Species contains \"rat\" OR must have value for Temperature and Temperature is between 15 and 25 °C"
                + " OR pH is less than 7 ] AND  NOT [Reliability is exact \"\"]]", restored.DisplayString);
        }

        [Fact]
        public void UnknownClauseTypeIsRefused()
        {
            // An unknown tag at the top level fails with NotSupportedException. An unknown child
            // tag inside a valid logical clause, built below, fails with NotImplementedException
            // instead.
            Assert.Throws<NotSupportedException>(() => BaseClauseViewModel.ReadFromStream(new MemoryStream(new byte[] { 9, 0, 0, 0, 0, 0 })));

            // A logical clause (type 1, not strict, no name, AND) whose one child has tag 7.
            var stream = new MemoryStream();
            // The writes must follow the field order ReadFromStream reads. The writer leaves the
            // stream open so its position can be reset for reading.
            using (var writer = new BinaryWriter(stream, System.Text.Encoding.UTF8, true))
            {
                writer.Write((byte)1);
                writer.Write(false);
                writer.Write(0);
                writer.Write(0);
                writer.Write(1);
                writer.Write((ushort)7);
                writer.Write(0);
            }
            stream.Position = 0;
            Assert.Throws<NotImplementedException>(() => BaseClauseViewModel.ReadFromStream(stream));
        }
    }
}
