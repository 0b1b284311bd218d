/*
 * Disposable dashboard widget, refreshed with a database connection and an issued-tool temporary
 * store.
 */
using System;
using System.Data.Common;
using Database.Update;

namespace ToolControlGUI.Dashboard
{
    public interface IDashboardWidget : IDisposable
    {
        void Refresh(DbConnection dbConnection, IssuedToolTempDb issuedTempDb);
    }
}
