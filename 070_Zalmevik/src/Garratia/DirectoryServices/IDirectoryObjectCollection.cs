using System;
using System.Collections.Generic;

namespace Zalmevik.Garratia.DirectoryServices
{
	public interface IDirectoryObjectCollection : IEnumerable<DirectoryObject>, IDisposable
	{
		DirectoryObject GetOne();

		// Retrieve the first one if there are multiple objects found!
		DirectoryObject FirstOne();

		DirectoryObject FirstOne(bool useOnlyCachedValues);

		int Count { get; }
	}
}
