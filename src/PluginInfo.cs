/*
 * Holds the add-on's fixed identifier, display name and version as constants.
 */
namespace MagicBeanDirectedGrowth;

internal static class PluginInfo
{
    public const string GUID = "MagicBeanDirectedGrowth";
    public const string NAME = "魔豆定向生长";
    public const string VERSION = "0.3.0";
}
