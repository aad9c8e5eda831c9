// Stand-in for the Toolbox client's Toolbox.Client.Declarations library: the client's settings.
namespace Toolbox.Client.Declarations.Services
{
    public interface IToolboxSettingsService
    {
        /// <summary>The value of a named setting, or null when it is not set.</summary>
        string GetSetting(string name);
    }
}
