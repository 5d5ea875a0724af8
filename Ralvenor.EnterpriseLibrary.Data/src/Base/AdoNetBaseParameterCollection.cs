/*
 * Keeps DbParameter objects of one provider type TP in a private List<TP> and exposes that list
 * through the non-generic IList, the generic IList<TP> and the library's
 * IAdoNetParameterCollection, so one instance serves code written against any of them. Nearly
 * every member forwards straight to the list, and only the two public Add methods check their
 * argument first. The static ApplyNullBehaviourToValue does not touch the list: it maps a raw
 * parameter value to null, an empty string, DBNull.Value or itself, depending on the chosen
 * NullBehaviour.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using Ralvenor.EnterpriseLibrary.Data.Properties;

#endregion

namespace Ralvenor.EnterpriseLibrary.Data.Base
{
    /// <summary>
    /// Represents a parameter collection
    /// </summary>
    public class AdoNetBaseParameterCollection<TP> : IAdoNetParameterCollection, IList, IList<TP> where TP : DbParameter, new()
    {
        //--------------------------- Constructors --------------------------------

        /// <inheritdoc />
        public AdoNetBaseParameterCollection()
        {
        }

        /// <inheritdoc />
        public AdoNetBaseParameterCollection(params DbParameter[] parameters)
        {
            // A null array leaves the collection empty instead of throwing.
            if (parameters != null)
            {
                foreach (var parameter in parameters)
                {
                    // The cast throws InvalidCastException for a parameter of another provider
                    // type, so every element must be a TP. A null element passes the cast, but
                    // Add(TP) then throws ArgumentNullException.
                    var addParameter = (TP) parameter;
                    Add(addParameter);
                }
            }
        }

        /// <summary>
        /// The single backing store for both interface views; it is created with the instance, so
        /// it is never null.
        /// </summary>
        private readonly List<TP> _parameterList = new List<TP>();

        #region ICollection Members

        /// <inheritdoc />
        public bool IsSynchronized => ((ICollection) _parameterList).IsSynchronized;

        /// <inheritdoc />
        public int Count => _parameterList.Count;

        /// <inheritdoc />
        public void CopyTo(Array array, int index)
        {
            ((ICollection) _parameterList).CopyTo(array, index);
        }

        /// <inheritdoc />
        public object SyncRoot => ((ICollection) _parameterList).SyncRoot;

        /// <inheritdoc />
        public IEnumerator GetEnumerator()
        {
            return _parameterList.GetEnumerator();
        }

        #endregion

        #region IList Members

        /// <inheritdoc />
        public bool IsReadOnly => ((IList) _parameterList).IsReadOnly;

        /// <inheritdoc />
        public object this[int index]
        {
            get => _parameterList[index];
            set => _parameterList[index] = value as TP;
        }

        /// <inheritdoc />
        public void RemoveAt(int index)
        {
            _parameterList.RemoveAt(index);
        }

        /// <inheritdoc />
        public void Insert(int index, object value)
        {
            ((IList) _parameterList).Insert(index, value);
        }

        /// <inheritdoc />
        public void Remove(object value)
        {
            ((IList) _parameterList).Remove(value);
        }

        /// <inheritdoc />
        public bool Contains(object value)
        {
            return ((IList) _parameterList).Contains(value);
        }

        /// <inheritdoc />
        public void Clear()
        {
            _parameterList.Clear();
        }

        /// <inheritdoc />
        public int IndexOf(object value)
        {
            return ((IList) _parameterList).IndexOf(value);
        }

        /// <inheritdoc />
        public int Add(object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Rejects parameters of other provider types so that the list holds only TP instances;
            // the message comes from the resource string.
            if (!(value is TP))
            {
                throw new ArgumentException(
                    Resources.Str_RalvenorLib_Core_Data_AdoNetBaseHelper_01, nameof(value));
            }

            // Goes through IList.Add so the return value is the new element's index, as the
            // non-generic IList contract requires.
            return ((IList) _parameterList).Add(value);
        }

        /// <inheritdoc />
        public int Add(TP value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            return ((IList) _parameterList).Add(value);
        }

        /// <inheritdoc />
        public bool IsFixedSize => ((IList) _parameterList).IsFixedSize;

        #endregion

        #region IList<TP> Members

        /// <summary>
        /// This member is explicit, so callers holding the class type reach the public Add(TP),
        /// which returns an index. Only code using ICollection&lt;TP&gt; ends up here.
        /// </summary>
        void ICollection<TP>.Add(TP item)
        {
            _parameterList.Add(item);
        }

        /// <inheritdoc />
        public bool Contains(TP item)
        {
            return _parameterList.Contains(item);
        }

        /// <inheritdoc />
        public void CopyTo(TP[] array, int arrayIndex)
        {
            _parameterList.CopyTo(array, arrayIndex);
        }

        /// <inheritdoc />
        public bool Remove(TP item)
        {
            return _parameterList.Remove(item);
        }

        IEnumerator<TP> IEnumerable<TP>.GetEnumerator()
        {
            return _parameterList.GetEnumerator();
        }

        /// <inheritdoc />
        public int IndexOf(TP item)
        {
            return _parameterList.IndexOf(item);
        }

        /// <inheritdoc />
        public void Insert(int index, TP item)
        {
            _parameterList.Insert(index, item);
        }

        TP IList<TP>.this[int index]
        {
            get => _parameterList[index];
            set => _parameterList[index] = value;
        }

        #endregion

        /// <summary>
        /// Applys the RalvenorDatabaseNullBehaviour to a given parameter value
        /// </summary>
        /// <param name="value">the parameter value to examine</param>
        /// <param name="nullBehaviour">the null behaviour using</param>
        /// <returns>returns the actual value</returns>
        public static object ApplyNullBehaviourToValue(object value, NullBehaviour nullBehaviour)
        {
            // NoConversion comes before every other rule, so null stays null and empty values pass
            // through unchanged.
            if (nullBehaviour == NullBehaviour.NoConversion)
            {
                return value;
            }

            switch (value)
            {
                case null:
                    // Both DBNull modes turn a null into DBNull.Value, and
                    // ConvertNullToEmptyString gives "". Every other mode, for example
                    // ConvertZeroIntToDBNull, returns null unchanged.
                    if (nullBehaviour == NullBehaviour.ConvertNullToDBNull ||
                        nullBehaviour == NullBehaviour.ConvertEmptyStringToDBNull)
                    {
                        return DBNull.Value;
                    }

                    return nullBehaviour == NullBehaviour.ConvertNullToEmptyString ? string.Empty : null;
                case string _:
                    // A non-empty string is returned as it is. An empty one becomes DBNull.Value
                    // only under ConvertEmptyStringToDBNull, so "" with ConvertNullToDBNull stays
                    // "".
                    return value.ToString().Length > 0
                        ? value
                        : nullBehaviour == NullBehaviour.ConvertEmptyStringToDBNull ? DBNull.Value : value;
                case Guid guid:
                    // Only Guid.Empty under ConvertEmptyGuidToDBNull becomes DBNull.Value. Any
                    // other Guid, under any mode, is returned itself.
                    return guid == Guid.Empty
                        ? (nullBehaviour == NullBehaviour.ConvertEmptyGuidToDBNull ? DBNull.Value : (object) guid)
                        : value;
                // The three labels share one body: a zero short, int or long becomes DBNull.Value
                // under ConvertZeroIntToDBNull, and Convert.ToInt64 widens each type so it can be
                // compared with 0. Other numeric types, such as byte or decimal, fall through to
                // default even when they are zero.
                case short _ when Convert.ToInt64(value) == 0:
                case int _ when Convert.ToInt64(value) == 0:
                case long _ when Convert.ToInt64(value) == 0:
                    return nullBehaviour == NullBehaviour.ConvertZeroIntToDBNull ? DBNull.Value : value;
                default:
                    return value;
            }
        }
    }
}
