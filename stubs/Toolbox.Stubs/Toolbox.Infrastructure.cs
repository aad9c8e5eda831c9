// Stand-in for the Toolbox client's Toolbox.Infrastructure library: the services the host client
// hands to its plug-ins through MEF. The wizard calls members of the client service only; the
// others it takes and passes on.
using System;
using RENDALOR.Toolbox.CS.Declarations;
using RENDALOR.Toolbox.CS.Declarations.ToolboxObjectsMetadata;

namespace Toolbox.Infrastructure.Services
{
    public interface IToolboxClientService
    {
        /// <summary>The Toolbox server the client is connected to.</summary>
        IToolboxServerClient Client { get; }

        /// <summary>The info of the named object of that info type (e.g. a database).</summary>
        ToolboxObjectInfo GetObjectByName(string name, Type objectInfoType);
    }
}

namespace Toolbox.Infrastructure
{
    public interface IDialogService
    {
    }
}

namespace Toolbox.Infrastructure.Views
{
    public interface IDocumentTree
    {
    }
}

namespace Toolbox.Infrastructure.Controllers
{
    public interface IImportInformer
    {
    }
}
