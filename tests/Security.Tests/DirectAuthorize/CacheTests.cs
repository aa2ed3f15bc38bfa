using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.Garratia;

namespace Security.Tests.DirectAuthorize
{
    /// <summary>
    /// The agent's caches: the on-disk B-tree of serialized values (SerializedBTree over BTree) and
    /// the in-memory CacheDictionary with its negative entries.
    /// </summary>
    public class CacheTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "dzcache-" + Guid.NewGuid().ToString("N"));

        public CacheTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        [Fact]
        public void SerializedBTreeWritesAndReadsBack()
        {
            string path = Path.Combine(m_dir, "sids");
            using (var tree = new SerializedBTree<SerializableSid>(new BTree(path, FileMode.Create, 2)))
            {
                tree["alice"] = new SerializableSid("S-1-5-21-1-2-3-1001");
                tree["bob"] = new SerializableSid("S-1-5-21-1-2-3-1002");
                tree.Commit();
                tree["carol"] = new SerializableSid("S-1-5-21-1-2-3-1003");
                tree.RollBack();
            }

            using (var tree = new SerializedBTree<SerializableSid>(new BTree(path, FileMode.Open, 2)))
            {
                // the agent walks the keys (the key collection has no count)
                var keys = new List<string>();
                foreach (string key in tree.Keys)
                    keys.Add(key);
                Assert.Equal(new[] { "alice", "bob" }, keys);
                SerializableSid sid;
                Assert.True(tree.TryGetValue("bob", out sid));
                Assert.Equal("S-1-5-21-1-2-3-1002", sid.ToString());
                Assert.False(tree.ContainsKey("carol"));
            }
        }

        [Fact]
        public void SerializedBTreeKeepsStoredErrors()
        {
            string path = Path.Combine(m_dir, "names");
            using (var tree = new SerializedBTree<SerializableSid>(new BTree(path, FileMode.Create, 2)))
            {
                tree.AddException("ghost", new Error(new InvalidOperationException("no such user")));
                tree.Commit();
            }
            using (var tree = new SerializedBTree<SerializableSid>(new BTree(path, FileMode.Open, 2)))
            {
                SerializableSid sid;
                Error error;
                tree.TryGetValue("ghost", out sid, out error);
                Assert.Null(sid);
                Assert.Equal("no such user", error.Message);
            }
        }

        [Fact]
        public void CacheDictionaryServesValuesAndNegativeEntries()
        {
            var cache = new CacheDictionary<string, SerializableSid>();
            SerializableSid value;
            // First lookup of an unknown key: not found, and the caller now owns the update
            Assert.False(cache.TryGetValue("alice", TimeSpan.FromMinutes(5), TimeSpan.FromSeconds(1), out value));
            cache.SetValues(new[]
            {
                new Result<string, SerializableSid> { Key = "alice", Value = new SerializableSid("S-1-5-21-1-2-3-1001") },
                new Result<string, SerializableSid> { Key = "ghost", Exception = new InvalidOperationException("no such user") }
            });

            Assert.True(cache.TryGetValue("alice", TimeSpan.FromMinutes(5), TimeSpan.FromSeconds(1), out value));
            Assert.Equal("S-1-5-21-1-2-3-1001", value.ToString());
            var ex = Assert.Throws<Exception>(() => cache.TryGetValue("ghost", TimeSpan.FromMinutes(5), TimeSpan.FromSeconds(1), out value));
            Assert.Equal("no such user", ex.Message);
            Assert.Equal(2, cache.DumpCache().Count);
        }

        [Fact]
        public void CacheDictionaryTimesOutWhileAnUpdateIsPending()
        {
            var cache = new CacheDictionary<string, SerializableSid>();
            SerializableSid value;
            cache.TryGetValue("alice", TimeSpan.FromMinutes(5), TimeSpan.FromSeconds(1), out value);
            var ex = Assert.Throws<Exception>(() => cache.TryGetValue("alice", TimeSpan.FromMinutes(5), TimeSpan.FromMilliseconds(200), out value));
            Assert.Contains("Timed out", ex.Message);
        }
    }
}
