/*
 * Exposes the application configuration section "ralvenor.enterpriselibrary.data" as typed
 * settings: a connection string, a command timeout in seconds and a SQL tracing flag. Each getter
 * reads the raw value through the base indexer by key and casts it to its declared type. The keys
 * come from the shared property collection that the constructor fills, so any key added there also
 * needs its own getter here.
 */
using System.Configuration;

namespace Ralvenor.EnterpriseLibrary.Data.Configuration {
  public class LibraryConfiguration : ConfigurationSection {
    private static readonly ConfigurationProperty _connectionString = new ConfigurationProperty("connectionString",
                                                                                                typeof (string),
                                                                                                "",
                                                                                                ConfigurationPropertyOptions.None);

    private static readonly ConfigurationProperty _commandTimeoutSeconds = new ConfigurationProperty("commandTimeoutSeconds",
                                                                                                     typeof (int),
                                                                                                     0,
                                                                                                     ConfigurationPropertyOptions.None);

    private static readonly ConfigurationProperty _traceSqlEnabled = new ConfigurationProperty("traceSqlEnabled",
                                                                                               typeof (bool),
                                                                                               false,
                                                                                               ConfigurationPropertyOptions.None);

    /// <summary>
    /// Shared by all instances and rebuilt by each constructor from the same three static
    /// descriptors, so the base class always sees these three keys.
    /// </summary>
    private static ConfigurationPropertyCollection _properties;

    public static LibraryConfiguration Current {
      // GetSection yields null when the section is missing from the configuration file, and a new
      // instance then supplies the defaults: an empty connection string, a timeout of 0 and
      // tracing off.
      get { return (LibraryConfiguration)ConfigurationManager.GetSection("ralvenor.enterpriselibrary.data") ?? new LibraryConfiguration(); }
    }

    public LibraryConfiguration() {
      _properties = new ConfigurationPropertyCollection { _connectionString, _commandTimeoutSeconds, _traceSqlEnabled };
      Initialize();
    }

    public void Initialize() {}

    protected override ConfigurationPropertyCollection Properties {
      get { return _properties; }
    }

    public SmartConnectionString ConnectionString {
      // Builds a new SmartConnectionString from the raw string on every read; the string is empty
      // when unset.
      get { return new SmartConnectionString((string)this["connectionString"]); }
    }

    public int CommandTimeoutSeconds {
      get { return (int)this["commandTimeoutSeconds"]; }
    }

    public bool TraceSqlEnabled {
      get { return (bool)this["traceSqlEnabled"]; }
    }
  }
}
