/*
 * Runs one database server process for the whole Data collection. The constructor reads the port
 * from the configured connection string and starts SqlServerStandIn.dll with that port and a new
 * temporary database file. It then blocks until the port accepts TCP connections. xUnit builds the
 * fixture once for the classes marked [Collection("Data")] and passes it to their constructors.
 * Dispose clears the pooled connections, stops the process and deletes its files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Ralvenor.EnterpriseLibrary.Data.Configuration;
using Ralvenor.EnterpriseLibrary.Data.Sql;
using Xunit;

namespace Ralvenor.EnterpriseLibrary.Tests
{
	/// <summary>
	/// Starts the SQL Server stand-in (stubs/SqlServerStandIn) with a new database on the port of
	/// the configured connection string, and stops it after the Data tests.
	/// </summary>
	public class DataFixture : IDisposable
	{
		private readonly Process server;
		private readonly string databaseFile = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N") + ".db");

		public DataFixture()
		{
			string connectionString = LibraryConfiguration.Current.ConnectionString.ConnectionString;
			int port = int.Parse(connectionString.Split(',', ';')[1]);
			// CodeBase is the build output even when the test runner shadow-copies the assembly.
			string binDirectory = Path.GetDirectoryName(new Uri(typeof(DataFixture).Assembly.CodeBase).LocalPath);
			// The bin folder sits under a folder such as Debug or Release, so the server is taken
			// from the same build configuration as the tests.
			string configuration = new DirectoryInfo(binDirectory).Parent.Name;
			string standIn = Path.GetFullPath(Path.Combine(binDirectory, "..", "..", "..", "..", "stubs", "SqlServerStandIn", "bin", configuration, "net10.0", "SqlServerStandIn.dll"));

			server = Process.Start(new ProcessStartInfo("dotnet", "\"" + standIn + "\" " + port + " \"" + databaseFile + "\"") { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
			// Polls every 100 ms, which is about ten seconds in all. After 100 refused
			// connections, or as soon as the process has exited, the filter lets the second catch
			// throw with the server's error output.
			for (int attempt = 0; ; attempt++)
			{
				try
				{
					using (new TcpClient("127.0.0.1", port))
						break;
				}
				catch (SocketException) when (attempt < 100 && !server.HasExited)
				{
					Thread.Sleep(100);
				}
				catch (SocketException)
				{
					throw new Exception("The SQL Server stand-in did not start: " + server.StandardError.ReadToEnd());
				}
			}
		}

		public AdoNetSqlQuerier CreateQuerier()
		{
			return new AdoNetSqlQuerier();
		}

		public void Dispose()
		{
			// Pooled connections are closed before the kill so none are left tied to the stopped
			// process.
			System.Data.SqlClient.SqlConnection.ClearAllPools();
			server.Kill();
			server.WaitForExit();
			// Removes the database file and any file whose name begins with its name.
			foreach (string file in Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(databaseFile) + "*"))
				File.Delete(file);
		}
	}

	[CollectionDefinition("Data")]
	public class DataCollection : ICollectionFixture<DataFixture>
	{
	}
}
