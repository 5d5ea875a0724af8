using System;
using System.Configuration;
using Ralvenor.EnterpriseLibrary.Data.Common;

namespace Ralvenor.EnterpriseLibrary.Data
{
	/// <summary>
	/// A smart database connection string implementation.
	/// </summary>
	public class SmartConnectionString : ICloneable, IComparable, IComparable<SmartConnectionString>, IEquatable<SmartConnectionString>
	{
		#region Private Members

		private string _connectionString;
		private string _providerName;

		#endregion

		#region Static Methods

		/// <summary>
		/// Indicates whether the specified <see cref="SmartConnectionString"/> is null or an empty string.
		/// </summary>
		/// <param name="connectionString">The <see cref="SmartConnectionString"/> to test</param>
		/// <returns>true if connectionString is null or an empty string; otherwise, false.</returns>
		/// <since>2.0.4</since>
		public static bool IsNullOrEmpty (SmartConnectionString connectionString)
		{
			return (connectionString == null || connectionString.IsEmpty);
		}

		/// <summary>
		/// Returns a copy of the connection string, or the connection string itself if it is null or empty.
		/// </summary>
		/// <param name="connectionString">The connection string to use as a basis for the new <see cref="SmartConnectionString"/>.</param>
		/// <returns>A new <see cref="SmartConnectionString"/>.</returns>
		public static SmartConnectionString ReplaceConnectionStringTilde (SmartConnectionString connectionString)
		{
			// Null and empty instances are handed back as the same reference; anything else comes
			// back as a new instance with the same connection string and provider name.
			if (IsNullOrEmpty(connectionString))
			{
				return connectionString;
			}
			else
			{
				return (connectionString.Clone() as SmartConnectionString);
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a new instance of the <see cref="SmartConnectionString"/> class. 
		/// </summary>
		public SmartConnectionString () { }

		/// <summary>
		/// Creates a new instance of the <see cref="SmartConnectionString"/> class. 
		/// </summary>
		/// <param name="connectionString">A database connection string.</param>
		public SmartConnectionString (string connectionString)
		{
			_connectionString = connectionString;
		}

		/// <summary>
		/// Creates a new instance of the <see cref="SmartConnectionString"/> class. 
		/// </summary>
		/// <param name="connectionString">A database connection string.</param>
		/// <param name="providerName">A database connection provider.</param>
		public SmartConnectionString (string connectionString, string providerName)
		{
			_connectionString = connectionString;
			_providerName = providerName;
		}

		/// <summary>
		/// Creates a new instance of the <see cref="SmartConnectionString"/> class. 
		/// </summary>
		/// <param name="connectionStringSettings"></param>
		public SmartConnectionString (ConnectionStringSettings connectionStringSettings)
		{
			// Passing null settings throws here; the other constructors accept null values.
			_connectionString = connectionStringSettings.ConnectionString;
			_providerName = connectionStringSettings.ProviderName;
		}

		/// <summary>
		/// Creates a new instance of the <see cref="SmartConnectionString"/> class. 
		/// </summary>
		/// <param name="other">A <see cref="SmartConnectionString"/>.</param>
		public SmartConnectionString (SmartConnectionString other)
		{
			// A null source leaves both fields null; an empty one keeps its provider name.
			if (other != null)
			{
				_connectionString = other._connectionString;
				_providerName = other._providerName;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns a <see cref="string"/> that represents the current <see cref="object"/>.
		/// </summary>
		/// <returns>A <see cref="string"/> that represents the current <see cref="object"/>.</returns>
		public override string ToString ()
		{
			return _connectionString;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets a value that indicates whether the connection string is empty or null.
		/// </summary>
		/// <value></value>
		public bool IsEmpty
		{
			get
			{
				return String.IsNullOrEmpty(_connectionString);
			}
		}

		/// <summary>
		/// Gets or sets the database connection string.
		/// </summary>
		public string ConnectionString
		{
			get
			{
				if (!string.IsNullOrEmpty(_connectionString))
				{
					return _connectionString;
				}
				else
				{
					return _connectionString;
				}
			}
			set
			{
				_connectionString = value;
			}
		}

		/// <summary>
		/// Gets or sets the database connection provider.
		/// </summary>
		public string ProviderName
		{
			get { return _providerName; }
			set { _providerName = value; }
		}

		/// <summary>
		/// Gets <see cref="ConnectionStringInfo"/> about the connection string.
		/// </summary>
		public ConnectionStringInfo Info
		{
			get { return new ConnectionStringInfo(this); }
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>
		/// A new object that is a copy of this instance.
		/// </returns>
		public object Clone ()
		{
			return new SmartConnectionString(this);
		}

		#endregion

		#region IComparable Members

		/// <summary>
		/// Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
		/// </summary>
		/// <param name="obj">An object to compare with this instance.</param>
		/// <returns>
		/// A 32-bit signed integer that indicates whether this instance precedes, follows, or appears in the same position in the sort order as the value parameter.
		/// </returns>
		public int CompareTo (object obj)
		{
			return CompareTo(obj as SmartConnectionString);
		}

		#endregion

		#region Overriden Members

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>
		/// A 32-bit signed integer hash code.
		/// </returns>
		public override int GetHashCode ()
		{
			// An empty string hashes to zero, as Equals treats two empty instances as equal.
			if (!String.IsNullOrEmpty(_connectionString))
			{
				return _connectionString.GetHashCode();
			}
			else
			{
				return 0;
			}
		}

		#endregion

		#region Operators

		#endregion

		#region IComparable<SmartConnectionString> Members

		/// <summary>
		/// Compares the <see cref="SmartConnectionString"/> to another object.
		/// </summary>
		/// <param name="other">Another object to compare to.</param>
		/// <returns>An <see cref="int"/> indicating whether current instance precedes, follows, or occurs in 
		/// the same position in the sort order as <paramref name="other"/>.</returns>
		/// <since>3.1.22</since>
		public int CompareTo (SmartConnectionString other)
		{
			// Ordering and equality use the connection string alone, compared ordinally and
			// case-sensitively; the provider name is ignored, and a null argument sorts first.
			if (ReferenceEquals(other, null))
			{
				return 1;
			}
			return String.Compare(_connectionString, other._connectionString, StringComparison.Ordinal);
		}

		#endregion

		#region IEquatable<SmartConnectionString> Members

		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <param name="other">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
		/// <returns>true if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, false.</returns>
		/// <filterpriority>2</filterpriority>
		public bool Equals (SmartConnectionString other)
		{
			// Equal only when CompareTo returns zero, so two instances that differ only in
			// provider name count as equal.
			return (CompareTo(other) == 0);
		}

		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
		/// <returns>true if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, false.</returns>
		/// <filterpriority>2</filterpriority>
		public override bool Equals (object obj)
		{
			// A non-SmartConnectionString argument becomes null here, which CompareTo sorts first,
			// so it is not equal.
			return Equals(obj as SmartConnectionString);
		}

		#endregion
	}
}
