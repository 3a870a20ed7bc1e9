/*
 * Keys of the CustomParameter rows that hold named string settings.
 */
namespace Sellerix.Probability.Common.Enums
{
    public enum CustomParameterType
    {
        ConfigurationSource,
        BaseItemProbabilityVersion
    }
}
