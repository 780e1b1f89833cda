/*
 * Converts between nullable DateTime values and the yyyy-MM-dd text that dates are stored as in
 * SQLite, using invariant culture in both directions.
 */
using System;
using Microsoft.Data.Sqlite;
using System.Globalization; // DateTime.TryParseExact용

namespace Chicklist.Data
{
    public static class DbHelper
    {
        // SQLite 저장 포맷
        private const string SqliteDateFormat = "yyyy-MM-dd";

        // DB → .NET DateTime? 변환
        public static DateTime? GetDateValue(object dbValue)
        {
            // DB에 값이 없으면 null
            if (dbValue == DBNull.Value || dbValue == null || string.IsNullOrWhiteSpace(dbValue.ToString()))
                return null;

            string dateStr = dbValue.ToString().Trim();
            // Only the exact pattern parses. A value with a time part or with slashes returns
            // null, just like a missing value.
            if (DateTime.TryParseExact(
                    dateStr,
                    SqliteDateFormat,
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out DateTime date))
            {
                return date; // 성공시 리턴
            }

            // 변환 실패 시에도 null 반환
            return null;
        }

        public static object SetDateValue(DateTime? date)
        {
            // null이면 DB null
            if (!date.HasValue)
                return DBNull.Value;

            // Any time of day is dropped, so a round trip through GetDateValue keeps only the date
            // at midnight.
            return date.Value.ToString(SqliteDateFormat, CultureInfo.InvariantCulture);
        }
    }
}
