/*
 * Tests the data layer's helper types: typed parameter collections, null-behaviour conversion of
 * parameter values, SmartConnectionString comparison and provider detection, text hints on enum
 * members, and the lock guard. Each test checks one type's rules through its public or static
 * members.
 */
using System;
using System.Data.SqlClient;
using System.Threading;
using Ralvenor.EnterpriseLibrary.Data;
using Ralvenor.EnterpriseLibrary.Data.Base;
using Ralvenor.EnterpriseLibrary.Data.Common;
using Ralvenor.EnterpriseLibrary.Data.Sql;
using Xunit;

namespace Ralvenor.EnterpriseLibrary.Tests
{
	public class DataTypesTests
	{
		[Fact]
		public void ParameterCollectionsTakeOnlyTheirProvidersParameters()
		{
			// Takes the SqlParameter instances given and keeps both.
			IAdoNetParameterCollection parameters = new AdoNetSqlQuerier().CreateParameterCollection(new SqlParameter("@a", 1), new SqlParameter("@b", 2));
			Assert.Equal(2, parameters.Count);

			AdoNetSqlParameterCollection collection = new AdoNetSqlParameterCollection();
			// Through the object overload, a parameter from another provider is rejected with
			// ArgumentException and null with ArgumentNullException, while the constructor fails
			// with InvalidCastException instead.
			Assert.Throws<ArgumentException>(() => collection.Add((object)new System.Data.OleDb.OleDbParameter()));
			Assert.Throws<ArgumentNullException>(() => collection.Add((object)null));
			Assert.Throws<InvalidCastException>(() => new AdoNetSqlParameterCollection(new System.Data.OleDb.OleDbParameter()));
		}

		[Fact]
		public void NullBehaviourConvertsEmptyValues()
		{
			// Each mode converts only its own kind of empty value; any other value passes through
			// unchanged.
			Func<object, NullBehaviour, object> apply = AdoNetSqlParameterCollection.ApplyNullBehaviourToValue;

			Assert.Null(apply(null, NullBehaviour.NoConversion));
			Assert.Equal(DBNull.Value, apply(null, NullBehaviour.ConvertNullToDBNull));
			// ConvertEmptyStringToDBNull also turns null into DBNull, but ConvertZeroIntToDBNull
			// leaves null as it is.
			Assert.Equal(DBNull.Value, apply(null, NullBehaviour.ConvertEmptyStringToDBNull));
			Assert.Equal(string.Empty, apply(null, NullBehaviour.ConvertNullToEmptyString));
			Assert.Null(apply(null, NullBehaviour.ConvertZeroIntToDBNull));
			Assert.Equal(DBNull.Value, apply(string.Empty, NullBehaviour.ConvertEmptyStringToDBNull));
			// Whitespace does not count as empty, so it is kept.
			Assert.Equal(" ", apply(" ", NullBehaviour.ConvertEmptyStringToDBNull));
			Assert.Equal(DBNull.Value, apply(Guid.Empty, NullBehaviour.ConvertEmptyGuidToDBNull));
			Assert.Equal(Guid.Empty, apply(Guid.Empty, NullBehaviour.ConvertNullToDBNull));
			// A zero long becomes DBNull, while a zero decimal and a non-zero int pass through.
			Assert.Equal(DBNull.Value, apply(0L, NullBehaviour.ConvertZeroIntToDBNull));
			Assert.Equal(0m, apply(0m, NullBehaviour.ConvertZeroIntToDBNull));
			Assert.Equal(5, apply(5, NullBehaviour.ConvertZeroIntToDBNull));
		}

		[Fact]
		public void SmartConnectionStringsCompareByTheirText()
		{
			// The provider name takes no part in equality, ordering or hashing; only the
			// connection text does.
			SmartConnectionString first = new SmartConnectionString("Data Source=a", "System.Data.SqlClient");
			SmartConnectionString same = new SmartConnectionString("Data Source=a", "System.Data.OleDb");
			SmartConnectionString other = new SmartConnectionString("Data Source=b");

			Assert.True(first.Equals(same));
			Assert.True(first.CompareTo(other) < 0);
			Assert.Equal(0, first.CompareTo((object)same));
			Assert.Equal(first.GetHashCode(), same.GetHashCode());
			Assert.False(first.Equals(null));
			Assert.False(first.Equals((object)"Data Source=a"));
			// Any instance sorts after null.
			Assert.True(first.CompareTo(null) > 0);
			Assert.True(SmartConnectionString.IsNullOrEmpty(null));
			Assert.True(SmartConnectionString.IsNullOrEmpty(new SmartConnectionString("")));

			// Returns a new instance that keeps the provider name, but an empty connection string
			// comes back as the same instance.
			SmartConnectionString copy = SmartConnectionString.ReplaceConnectionStringTilde(first);
			Assert.NotSame(first, copy);
			Assert.Equal("System.Data.SqlClient", copy.ProviderName);
			SmartConnectionString empty = new SmartConnectionString();
			Assert.Same(empty, SmartConnectionString.ReplaceConnectionStringTilde(empty));

			// The database type follows the provider name: SqlClient gives SqlServer, OleDb gives
			// Access, and no provider gives Unknown.
			Assert.Equal(DatabaseType.SqlServer, first.Info.DatabaseType);
			Assert.Equal(DatabaseType.Access, same.Info.DatabaseType);
			Assert.Equal(DatabaseType.Unknown, other.Info.DatabaseType);
		}

		private enum Mode
		{
			None,
			/// <summary>
			/// None carries no hint, so it has no text value.
			/// </summary>
			[EnumModeHint("fast")] Fast,
			[EnumModeHint("safe")] Safe
		}

		[Fact]
		public void EnumModeHintsMapTextToMembers()
		{
			Assert.Equal("safe", EnumModeHintAttribute.GetTextValue(Mode.Safe));
			Assert.Null(EnumModeHintAttribute.GetTextValue(Mode.None));
			// Text lookup ignores case, and unknown or null text falls back to None.
			Assert.Equal(Mode.Fast, EnumModeHintAttribute.GetEnum<Mode>("FAST"));
			Assert.Equal(Mode.None, EnumModeHintAttribute.GetEnum<Mode>("unknown"));
			Assert.Equal(Mode.None, EnumModeHintAttribute.GetEnum<Mode>(null));
		}

		[Fact]
		public void LockGuardHoldsTheLockUntilDisposed()
		{
			object lockObject = new object();
			// Runs on a new thread because Monitor is re-entrant, so the owning thread could
			// always enter again; it exits only after a successful entry.
			Func<bool> tryEnterElsewhere = () =>
			{
				bool entered = false;
				Thread thread = new Thread(() =>
				{
					entered = Monitor.TryEnter(lockObject);
					if (entered)
						Monitor.Exit(lockObject);
				});
				thread.Start();
				thread.Join();
				return entered;
			};
			// While the guard is alive, another thread cannot take the lock; after Dispose it can.
			using (new AdoNetLockGuard(lockObject))
			{
				Assert.False(tryEnterElsewhere());
			}
			Assert.True(tryEnterElsewhere());
		}
	}
}
