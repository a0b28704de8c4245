using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace Valribex.Utilities.DataAccess.Core
{
    /// <summary>
    /// Common data extensions for ADO.Net components
    /// </summary>
    [DebuggerStepThrough()]
    public static class DataExtension
    {

        /// <summary>
        /// Convert the value object into Enumeration type
        /// </summary>
        /// <typeparam name="T">Type to convert into</typeparam>
        /// <param name="value">value to be converted</param>
        /// <returns>the default if conversion is failed</returns>
        public static T ToEnum<T>(this object value) where T : struct
        {
            T enumVal;
            // Enum.TryParse also accepts numeric text, so "5" can give a value with no named
            // member. Case is matched exactly, and unparseable text gives default(T).
            if ((value != null) && value != DBNull.Value && !string.IsNullOrWhiteSpace(value.ToString()) && Enum.TryParse<T>(value.ToString(), out enumVal))
            {
                return enumVal;
            }
            return default(T);
        }

        /// <summary>
        /// Convert the SqlParameter to Enumeration type
        /// </summary>
        /// <typeparam name="T">Type to convert into</typeparam>
        /// <param name="parameter">SqlParameter to be converted</param>
        /// <returns>the default if conversion is failed</returns>
        public static T ToEnum<T>(this SqlParameter parameter) where T : struct
        {
            // The parameter itself must not be null. A null or DBNull Value gives default(T).
            return parameter.Value.ToEnum<T>();
        }

        /// <summary>
        /// Convert value to specified type
        /// </summary>
        /// <typeparam name="T">THe target type</typeparam>
        /// <param name="value">Value has to be cast</param>
        /// <param name="format">format is required as string in case destiantion type is datetime. Default format is dd/MM/yyyy</param>
        /// <returns>The default of the type if value cannot be cast otherwise, cast value</returns>
        public static T ToType<T>(this object value, string format = "dd/MM/yyyy")
        {
            // Null and DBNull both map to default(T), which is null for nullable targets and zero
            // or DateTime.MinValue for value types.
            if (value == null || value == DBNull.Value) return default(T);
            // Blank or whitespace strings count as missing and give default(T) instead of a parse
            // failure.
            if (value is string && typeof(T) != typeof(string))
            {
                if (string.IsNullOrWhiteSpace(value.ToString()))
                    return default(T);
            }
            else if (!(value is string) && typeof(T) == typeof(string))
                return (T)(object)(value.ToString());
            else if (!(value is T))
                throw new Exception($"Current value {value} is of type {value.GetType()} cannot be convert into {typeof(T)}");
            else return (T)value;

            // Only a non-blank string bound for a non-string type gets here; every other input has
            // already returned or thrown above. Any parse failure below falls through to
            // default(T), so "abc" as int or "300" as byte both give 0 rather than an error.
            if (typeof(T) == typeof(byte) || typeof(T) == typeof(byte?))
            {
                byte r;
                if (byte.TryParse(value.ToString(), out r))
                    return (T)(object)r;
            }
            else if (typeof(T) == typeof(short) || typeof(T) == typeof(short?))
            {
                short s;
                if (short.TryParse(value.ToString(), out s))
                    return (T)(object)s;
            }
            else if (typeof(T) == typeof(int) || typeof(T) == typeof(int?))
            {
                int i;
                if (int.TryParse(value.ToString(), out i))
                    return (T)(object)i;
            }
            else if (typeof(T) == typeof(long) || typeof(T) == typeof(long?))
            {
                long l;
                if (long.TryParse(value.ToString(), out l))
                    return (T)(object)l;
            }
            else if (typeof(T) == typeof(decimal) || typeof(T) == typeof(decimal?))
            {
                decimal cur;
                // decimal.TryParse uses the current culture, so the decimal separator depends on
                // the thread culture.
                if (decimal.TryParse(value.ToString(), out cur))
                    return (T)(object)cur;
            }
            else if (typeof(T) == typeof(DateTime) || typeof(T) == typeof(DateTime?))
            {
                DateTime d;
                // The format must match exactly. With "dd/MM/yyyy", "25/12/2020" parses but
                // "2020-12-25" gives default(T). The "/" in the format stands for the current
                // culture's date separator.
                if (DateTime.TryParseExact(value.ToString(), format, CultureInfo.CurrentCulture, DateTimeStyles.None, out d))
                    return (T)(object)d;
            }
            return default(T);
        }

        /// <summary>
        /// Get the value of the particular column by index and return the particular type requested
        /// </summary>
        /// <typeparam name="T">The return type required</typeparam>
        /// <param name="instance">DataRow instance</param>
        /// <param name="columnIndex">Index of the column</param>
        /// <returns>Value cast into required type</returns>
        public static T data<T>(this DataRow instance, int columnIndex)
        {
            return instance[columnIndex].ToType<T>();
        }

        /// <summary>
        /// Get the value of the particular column by column name and return the particular type requested
        /// </summary>
        /// <typeparam name="T">The return type required</typeparam>
        /// <param name="instance">DataRow instance</param>
        /// <param name="columnName">Name of the column</param>
        /// <returns>Value cast into required type</returns>
        public static T data<T>(this DataRow instance, string columnName)
        {
            return instance[columnName].ToType<T>();
        }

        /// <summary>
        /// Get the value of sqlparamater from a DataManager instance and return the required type
        /// </summary>
        /// <typeparam name="T">The return type required</typeparam>
        /// <param name="instance">the datamanager instance</param>
        /// <param name="parameterName">parameter name</param>
        /// <returns>the value</returns>
        public static T data<T>(this DataManager instance, string parameterName)
        {
            // Reads the parameter's Value, so output parameters hold data only after the command
            // has run.
            return instance[parameterName].Value.ToType<T>();
        }

        /// <summary>
        /// Get the value of the particular column by index and return the particular type requested
        /// </summary>
        /// <typeparam name="T">The return type required</typeparam>
        /// <param name="instance">IDataReader instance</param>
        /// <param name="columnIndex">Index of the column</param>
        /// <returns>Value cast into required type</returns>
        public static T data<T>(this IDataRecord instance, int columnIndex)
        {
            return instance[columnIndex].ToType<T>();
        }

        /// <summary>
        /// Get the value of the particular column by column name and return the particular type requested
        /// </summary>
        /// <typeparam name="T">The return type required</typeparam>
        /// <param name="instance">IDataReader instance</param>
        /// <param name="columnName">Name of the column</param>
        /// <returns>Value cast into required type</returns>
        public static T data<T>(this IDataRecord instance, string columnName)
        {
            return instance[columnName].ToType<T>();
        }

        /// <summary>
        /// Returns an IEnumerable of the current generic type from a DataTable
        /// </summary>
        /// <typeparam name="T">Current return type required. This is also the type of lambda function current</typeparam>
        /// <param name="instance">datatable instance</param>
        /// <param name="current">the row iteration function</param>
        /// <returns>a list of IEnumerable</returns>
        public static IEnumerable<T> GetList<T>(this DataTable instance, Func<DataRow, T> current)
        {
            // An always-true filter keeps every row.
            return GetList<T>(instance, current, r => true);
        }

        /// <summary>
        /// Returns an IEnumerable of the current generic type from a datatable after certain filtration
        /// </summary>
        /// <typeparam name="T">Current return type required. This is also the type of lambda function current</typeparam>
        /// <param name="instance">datatable instance</param>
        /// <param name="current">the row iteration function</param>
        /// <param name="condition">specific conditions to be met (Where clause)</param>
        /// <returns>a list of IEnumerable</returns>
        public static IEnumerable<T> GetList<T>(this DataTable instance, Func<DataRow, T> current, Func<DataRow, bool> condition)
        {
            // A null or empty table gives an empty sequence, so callers need no null check.
            if (instance == null || instance.Rows.Count == 0) return new T[] { };
            // The sequence is lazy. The filter and projection run on each enumeration, so changes
            // to the table after this call show up in the results.
            return instance.Rows.Cast<DataRow>().Where(r => condition(r)).Select(r => current(r));
        }
    }
}
