/*
 * Contract for a source that enumerates features as IRawFeature records.
 */
using System.Collections.Generic;

namespace Zalmevik.DirectAuthorize.Wrapper.Feature.Common
{
	public interface IEnumRawFeatures
	{
		IEnumerable<IRawFeature> GetFeatures();
	}
}
