/*
 * Forwards a date range to the data layer and returns its month-to-date summary unchanged.
 */
using System;
using zendavex.DataAccess;
using zendavex.ViewModels;

namespace zendavex.Business
{
    public class DashboardManager
    {
        public static MonthToDateSummary GetMonthToDateSummary(DateTime fromDate, DateTime toDate)
        {
            // A new helper is made on each call, so nothing is kept between calls.
            var dbHelper = new DatabaseHelper();
            return dbHelper.GetMonthToDateSummary(fromDate, toDate);
        }
    }
}
