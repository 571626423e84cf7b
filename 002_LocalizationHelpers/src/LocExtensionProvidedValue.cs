/*
 * Carries the target, key, resource type and fallback from a markup extension into the static
 * ProvideValue methods.
 */
namespace Localization.Helpers
{
    public class LocExtensionProvidedValue
    {
        public object TargetObject { get; set; }
        public string ResourceKey { get; set; }
        public ResourceType ResourceType { get; set; }
        public string DefaultValue { get; set; }
    }
}
