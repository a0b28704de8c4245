/*
 * Pins down the conversion helpers of the data-access library: ToEnum, ToType, data and GetList.
 * Each test shows that bad, blank, DBNull or null input falls back to a default value rather than
 * throwing, with one exception: a typed value of another type.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using Authentication.BusinessObjects;
using Valribex.Utilities.DataAccess.Core;
using Xunit;

namespace Security.Tests
{
    public class DataExtensionTests
    {
        [Fact]
        public void ToEnum_TakesNamesAndNumbers_ElseDefault()
        {
            // Enum names match case-sensitively ("disabled" gives NotSet), numbers of other
            // integral types such as byte map to members, and DBNull or blank text give NotSet.
            Assert.Equal(Status.Disabled, "Disabled".ToEnum<Status>());
            Assert.Equal(Status.Active, ((object)(byte)1).ToEnum<Status>());
            Assert.Equal(Status.NotSet, "disabled".ToEnum<Status>());
            Assert.Equal(Status.NotSet, DBNull.Value.ToEnum<Status>());
            Assert.Equal(Status.NotSet, " ".ToEnum<Status>());
        }

        [Fact]
        public void ToType_ParsesText_CastsValues_AndThrowsOnOtherTypes()
        {
            Assert.Equal(42, "42".ToType<int>());
            Assert.Equal(0, "abc".ToType<int>());
            // Text that cannot be parsed, or overflows the type ("300" for byte), gives
            // default(T), while blank text for a nullable type gives null.
            Assert.Equal((byte)0, "300".ToType<byte>());
            Assert.Null(" ".ToType<int?>());
            Assert.Equal(0L, DBNull.Value.ToType<long>());
            Assert.Equal("7", ((object)7).ToType<string>());
            Assert.Equal(7, ((object)7).ToType<int>());
            // A non-text value is cast only when its runtime type matches: a boxed long read as
            // int throws exactly Exception, which Assert.Throws checks strictly.
            Assert.Throws<Exception>(() => ((object)7L).ToType<int>());

            var culture = CultureInfo.CurrentCulture;
            // With the invariant culture, "25/12/2020" still parses, so the default date format is
            // day/month/year. Setting the culture keeps the result the same on every machine, and
            // the finally restores it for other tests.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                Assert.Equal(new DateTime(2020, 12, 25), "25/12/2020".ToType<DateTime>());
                Assert.Equal(default(DateTime), "2020-12-25".ToType<DateTime>());
                // An ISO date parses only when its format is passed, and gives default(DateTime)
                // without one.
                Assert.Equal(new DateTime(2020, 12, 25), "2020-12-25".ToType<DateTime>("yyyy-MM-dd"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void DataAndGetList_ReadRowsOfATable()
        {
            var table = new DataTable();
            table.Columns.Add("Id", typeof(string));
            table.Rows.Add("1");
            table.Rows.Add("2");
            table.Rows.Add(DBNull.Value);

            // The DBNull row maps to 0. The second overload keeps only the rows that pass the
            // filter, and a null table gives an empty list instead of throwing.
            Assert.Equal(new[] { 1, 2, 0 }, table.GetList(r => r.data<int>("Id")).ToArray());
            Assert.Equal(new[] { 2 }, table.GetList(r => r.data<int>(0), r => r.data<int>(0) > 1).ToArray());
            Assert.Empty(((DataTable)null).GetList(r => r.data<int>(0)));
        }
    }
}
