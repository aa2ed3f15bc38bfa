/*
 * Read-only raw feature record whose parent, dependencies and subfeatures are given as name
 * strings, not objects.
 */
namespace Zalmevik.DirectAuthorize.Wrapper.Feature.Common
{
	public interface IRawFeature
	{
		string Name { get; }
		string DisplayName { get; }
		bool Installed { get; }
		string FeatureType { get; }
		string Parent { get; }
		string[] DependsOn { get; }
		string[] SubFeatures { get; }
  }
}
