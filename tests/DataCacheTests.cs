/*
 * Tests the data cache through an SQL querier linked to a DataCacheManager. Queries tagged with
 * DataCacheInformation are answered from the cache until a write or an explicit invalidation names
 * one of their objects. The tests also check the manager's status counters and its background
 * scavenger. Each test builds its own manager with CreateManager, passing a Notification that
 * records the events the manager raises, and disposes the manager at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Ralvenor.EnterpriseLibrary.Data.Caching;
using Ralvenor.EnterpriseLibrary.Data.Caching.BackendStorage;
using Ralvenor.EnterpriseLibrary.Data.Sql;
using Xunit;

namespace Ralvenor.EnterpriseLibrary.Tests
{
	/// <summary>
	/// xUnit never runs test classes of the same named collection in parallel with each other, and
	/// the DataFixture passed to the constructor supplies the queriers.
	/// </summary>
	[Collection("Data")]
	public class DataCacheTests
	{
		private readonly DataFixture fixture;

		public DataCacheTests(DataFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>
		/// Records what the manager reports: each invalidation's list of related object names, the
		/// number of scavenge runs, and an optional hook that runs inside the scavenge callback
		/// after the count is raised.
		/// </summary>
		private class Notification : IDataCacheManagerNotification
		{
			public readonly List<IList<string>> Invalidated = new List<IList<string>>();
			public int Scavenged;
			public Action Scavenging;
			public void OnInvalidatedData(object sender, InvalidatedDataEventArgs args) { Invalidated.Add(args.RelatedObjectNames); }
			public void OnScavenged(object sender, EventArgs args) { Scavenged++; Scavenging?.Invoke(); }
		}

		/// <summary>
		/// Initializes a fresh manager from the given configuration and registers the notification,
		/// so each test sees only its own events and counters.
		/// </summary>
		private static DataCacheManager CreateManager(DataCacheManagerConfiguration configuration, Notification notification)
		{
			DataCacheManager manager = new DataCacheManager();
			manager.Initialize(configuration);
			manager.RegisterNotification(notification);
			return manager;
		}

		[Fact]
		public void QueriesAreServedFromTheCacheUntilInvalidated()
		{
			Notification notification = new Notification();
			using (DataCacheManager manager = CreateManager(new DataCacheManagerConfiguration(), notification))
			{
				AdoNetSqlQuerier querier = fixture.CreateQuerier();
				string table = DataQuerierTests.CreateItems(querier, "a", "b");
				// Links the querier to the manager, so calls that pass DataCacheInformation can be
				// served from its cache.
				querier.Initialize(manager);
				DataCacheInformation cached = new DataCacheInformation(table);
				string sql = "SELECT COUNT(*) FROM " + table;

				// The first cached read goes to the database and stores the count.
				Assert.Equal(2, querier.ExecuteValue(sql, cached));
				querier.ExecuteNonQuery("DELETE FROM " + table + " WHERE Name = 'a'");
				// Still 2 although a row is gone: the DELETE passed no cache information, so
				// nothing was invalidated and the stored result is returned.
				Assert.Equal(2, querier.ExecuteValue(sql, cached));
				// Without cache information, and with BypassCache, the query goes to the database
				// and sees the current count of 1.
				Assert.Equal(1, querier.ExecuteValue(sql));
				Assert.Equal(1, querier.ExecuteValue(sql, new DataCacheInformation(DataCacheUsage.BypassCache, table)));

				// The first cached read, the plain read and the bypassing read went to the
				// database, and the second cached read went to the cache: 4 queries, 1 from the
				// cache and 3 from the database.
				var statistics = querier.GetStatisticInformation();
				Assert.Equal(4, statistics.NumberOfPerformedQueries);
				Assert.Equal(1, statistics.NumberOfQueriesFromCache);
				Assert.Equal(3, statistics.NumberOfQueriesFromDatabase);

				// A write tagged with the table invalidates entries related to it and raises one
				// notification naming that table, so the next cached read goes back to the
				// database and sees 0.
				querier.ExecuteNonQuery("DELETE FROM " + table + " WHERE Name = 'b'", cached);
				Assert.Equal(new[] { table }, notification.Invalidated[0]);
				Assert.Equal(0, querier.ExecuteValue(sql, cached));

				// Invalidating an unrelated name leaves the entry in place, so this read is the
				// second cache hit; InvalidateData with no argument then empties the whole cache.
				querier.InvalidateData(new DataCacheInformation("Other"));
				Assert.Equal(0, querier.ExecuteValue(sql, cached));
				Assert.Equal(2, querier.GetStatisticInformation().NumberOfQueriesFromCache);
				querier.InvalidateData();
				Assert.Equal(0, manager.StatusInformation.ItemsInCacheCount);

				// Two texts with the same string hash are cached apart; the querier keys a query
				// by its text and its window of rows, "|0|0" for all of them.
				Dictionary<int, int> seen = new Dictionary<int, int>();
				// String hash codes can differ between processes, so a pair of texts whose keys
				// share a hash is searched for at run time; each query must then return its own
				// number, not the other's cached value.
				int one = 0, other = 0;
				for (int n = 0; other == 0; n++)
				{
					int hash = ("SELECT " + n + "|0|0").GetHashCode();
					if (seen.TryGetValue(hash, out one))
						other = n;
					else
						seen[hash] = n;
				}
				Assert.Equal(one, querier.ExecuteValue("SELECT " + one, cached));
				Assert.Equal(other, querier.ExecuteValue("SELECT " + other, cached));
			}
		}

		[Fact]
		public void LongKeysKeepBothHalves()
		{
			// A negative lower half must not spill into the upper half when the two ints are
			// packed into a long and read back.
			long key = DataCacheBackendStorageBase.MakeLong(1, -1);
			Assert.Equal(1, DataCacheBackendStorageBase.GetUpper(key));
			Assert.Equal(-1, DataCacheBackendStorageBase.GetLower(key));
		}

		[Fact]
		public void StatusCountsEqualTheCachedItems()
		{
			Notification notification = new Notification();
			using (DataCacheManager manager = CreateManager(new DataCacheManagerConfiguration(), notification))
			{
				AdoNetSqlQuerier querier = fixture.CreateQuerier();
				string table = DataQuerierTests.CreateItems(querier, "a");
				querier.Initialize(manager);

				// One cache entry related to two names: the table and Names.
				querier.ExecuteTable("SELECT * FROM " + table, new DataCacheInformation(table, "Names"));
				Assert.Equal(1, manager.StatusInformation.ItemsInCacheCount);
				Assert.Equal(1, manager.StatusInformation.AddCount);

				// The names are given in the other order, yet the single entry is removed, and
				// counted once, so RemoveCount is 1.
				querier.InvalidateData(new DataCacheInformation("Names", table));
				Assert.Equal(0, manager.StatusInformation.ItemsInCacheCount);
				Assert.Equal(1, manager.StatusInformation.RemoveCount);
			}
		}

		[Fact]
		public void ScavengingRemovesOldEntries()
		{
			Notification notification = new Notification();
			// A maximum live time of 0 makes the cached table stale at once, and the scavenger
			// runs every second.
			DataCacheManagerConfiguration configuration = new DataCacheManagerConfiguration { BackgroundScavengerIntervalSeconds = 1, ObjectInCacheMaxLiveTimeSeconds = 0 };
			using (DataCacheManager manager = CreateManager(configuration, notification))
			{
				AdoNetSqlQuerier querier = fixture.CreateQuerier();
				string table = DataQuerierTests.CreateItems(querier, "a");
				querier.Initialize(manager);
				querier.ExecuteTable("SELECT * FROM " + table, new DataCacheInformation(table));

				manager.StartScavenge();
				// Waits up to 50 × 100 ms, that is 5 seconds, for the first OnScavenged callback.
				for (int wait = 0; wait < 50 && notification.Scavenged == 0; wait++)
					Thread.Sleep(100);
				manager.StopScavenge();

				DataCacheManagerStatusInformation status = manager.StatusInformation;
				Assert.True(status.ScavengeRunCount > 0);
				Assert.Equal(0, status.ItemsInCacheCount);
				Assert.Equal(1, status.RemoveCount);
			}
		}

		[Fact]
		public void StopScavengeLetsARunningListenerCallBack()
		{
			ManualResetEvent entered = new ManualResetEvent(false), stopping = new ManualResetEvent(false);
			DataCacheManager manager = null;
			Notification notification = new Notification();
			// The listener signals that it is inside the scavenge callback, blocks until released
			// and then reads from the manager; manager is a captured variable, so the lambda sees
			// the instance assigned below.
			notification.Scavenging = () => { entered.Set(); stopping.WaitOne(); _ = manager.StatusInformation; };
			manager = CreateManager(new DataCacheManagerConfiguration { BackgroundScavengerIntervalSeconds = 1 }, notification);

			manager.StartScavenge();
			Assert.True(entered.WaitOne(5000));
			// StopScavenge runs on another thread and gets 300 ms to begin while the listener is
			// still blocked; after the release it must return within 5 seconds, so the listener's
			// StatusInformation read during the stop must not hang.
			Task stop = Task.Run(() => manager.StopScavenge());
			Thread.Sleep(300);
			stopping.Set();
			Assert.True(stop.Wait(5000));
			manager.Dispose();
		}
	}
}
