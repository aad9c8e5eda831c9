/*
 * Formats an IUCLID entity identifier as its type, a colon, then its entity id.
 */
using System;
using Toolbox.General.IUCLID.Id;

namespace Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.Tools
{
	internal static class IUCLIDIdImpTools
	{
		public static string AsString(this IUCLIDIdImp entityId)
		{
			return $"{entityId.Type}:{entityId.IUCLIDEntityId}";
		}
	}
}
