/*
 * Holds the counters of one import run as plain public fields that callers update directly, and
 * renders them as text for the import log.
 */
using System;
using System.Linq;

namespace Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.Tools
{
    /// <summary>
    /// <ENG>Class that represents the content of the import log</ENG>
    /// <CZE>Třída, která reprezentuje obsah importního protokolu</CZE>
    /// </summary>
    public class ImportOperationStatistics
	{
		/// <summary>
		/// Every counter starts at zero, so a new instance stands for a run in which nothing has
		/// been counted yet.
		/// </summary>
		public int EndpointStudyRecordXMLsCount = 0;
		public int SubstanceXMLsCount = 0;
		public int DossierXMLsCount = 0;
		public int TestMaterialsXMLsCount = 0;
		public int ReferenceSubstanceXMLsCount = 0;
		public int SubstanceCompositionXMLsCount = 0;
		public int EndpointStudyRecordXMLsWithAtLeastOneTBDataPointGeneratedCount = 0;
		public int ToolboxDataPointGeneratedCount = 0;
		public int ToolboxDataPointThrownoutDueToFilterCount = 0;

		public override string ToString()
		{
			// Joins the nine counters with Environment.NewLine, one Name=value pair per line in
			// declaration order, with no trailing newline; a fresh instance gives nine lines each
			// ending in =0.
			return string.Join(Environment.NewLine, new string[] {
			$"EndpointStudyRecordXMLsCount={EndpointStudyRecordXMLsCount}",
			$"SubstanceXMLsCount={SubstanceXMLsCount}",
			$"DossierXMLsCount={DossierXMLsCount}",
			$"TestMaterialsXMLsCount={TestMaterialsXMLsCount}",
			$"ReferenceSubstanceXMLsCount={ReferenceSubstanceXMLsCount}",
			$"SubstanceCompositionXMLsCount={SubstanceCompositionXMLsCount}",
			$"EndpointStudyRecordXMLsWithAtLeastOneTBDataPointGeneratedCount={EndpointStudyRecordXMLsWithAtLeastOneTBDataPointGeneratedCount}",
			$"ToolboxDataPointGeneratedCount={ToolboxDataPointGeneratedCount}",
			$"ToolboxDataPointThrownoutDueToFilterCount={ToolboxDataPointThrownoutDueToFilterCount}"
			});
		}
	}
}
