// Stand-in for WiX's Microsoft.Deployment.WindowsInstaller (DTF), which NuGet does not serve here.
// It reads Windows Installer packages through Debian's libmsi instead of Windows' msi.dll.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Deployment.WindowsInstaller
{
    public enum DatabaseOpenMode
    {
        ReadOnly,
        Transact,
        Direct,
        Create,
        CreateDirect
    }

    /// <summary>
    /// An open Windows Installer package.
    /// </summary>
    public class Database : IDisposable
    {
        private IntPtr _handle;

        public Database(string filePath, DatabaseOpenMode mode)
        {
            if (filePath == null)
                throw new ArgumentNullException(nameof(filePath));

            IntPtr error;
            // libmsi opens the path as it is, outside Mono's mapping of Windows separators.
            _handle = LibMsi.libmsi_database_new(filePath.Replace('\\', '/'), ToFlags(mode), null, out error);
            LibMsi.ThrowOnError(error, _handle, $"Can't open database {filePath}.");
        }

        /// <summary>
        /// Runs a query and gives the first column of each row, as text.
        /// </summary>
        public IList ExecuteQuery(string sql)
        {
            IntPtr error;
            IntPtr query = LibMsi.libmsi_query_new(Handle, sql, out error);
            LibMsi.ThrowOnError(error, query, $"Can't prepare query {sql}.");
            try
            {
                LibMsi.libmsi_query_execute(query, IntPtr.Zero, out error);
                LibMsi.ThrowOnError(error, query, $"Can't execute query {sql}.");

                var rows = new List<string>();
                IntPtr record;
                while ((record = LibMsi.libmsi_query_fetch(query, out error)) != IntPtr.Zero)
                {
                    rows.Add(LibMsi.TakeString(LibMsi.libmsi_record_get_string(record, 1)));
                    LibMsi.g_object_unref(record);
                }
                return rows;
            }
            finally
            {
                LibMsi.g_object_unref(query);
            }
        }

        /// <summary>
        /// The package's summary information stream.
        /// </summary>
        public SummaryInfo SummaryInfo => new SummaryInfo(Handle);

        public void Dispose()
        {
            if (_handle != IntPtr.Zero)
            {
                LibMsi.g_object_unref(_handle);
                _handle = IntPtr.Zero;
            }
        }

        private IntPtr Handle
        {
            get
            {
                if (_handle == IntPtr.Zero)
                    throw new ObjectDisposedException(nameof(Database));
                return _handle;
            }
        }

        /// <summary>
        /// libmsi's direct mode removes the file when it is closed without a commit, so the
        /// writable modes open as transactions; nothing here commits.
        /// </summary>
        private static uint ToFlags(DatabaseOpenMode mode)
        {
            switch (mode)
            {
                case DatabaseOpenMode.ReadOnly:
                    return LibMsi.FlagReadOnly;
                case DatabaseOpenMode.Create:
                case DatabaseOpenMode.CreateDirect:
                    return LibMsi.FlagCreate | LibMsi.FlagTransact;
                default:
                    return LibMsi.FlagTransact;
            }
        }
    }

    public class SummaryInfo
    {
        private const int SubjectProperty = 3;
        private const int AuthorProperty = 4;

        private readonly IntPtr _database;

        internal SummaryInfo(IntPtr database)
        {
            _database = database;
        }

        public string Subject => GetString(SubjectProperty);

        public string Author => GetString(AuthorProperty);

        private string GetString(int property)
        {
            IntPtr error;
            IntPtr info = LibMsi.libmsi_summary_info_new(_database, 0, out error);
            LibMsi.ThrowOnError(error, info, "Can't read summary information.");
            try
            {
                IntPtr value = LibMsi.libmsi_summary_info_get_string(info, property, out error);
                LibMsi.ThrowOnError(error, info, "Can't read summary information.");
                return value == IntPtr.Zero ? null : Marshal.PtrToStringAnsi(value);
            }
            finally
            {
                LibMsi.g_object_unref(info);
            }
        }
    }

    internal static class LibMsi
    {
        private const string Library = "libmsi.so.0";
        private const string GObject = "libgobject-2.0.so.0";
        private const string GLib = "libglib-2.0.so.0";

        internal const uint FlagReadOnly = 1;
        internal const uint FlagCreate = 2;
        internal const uint FlagTransact = 4;

        [DllImport(Library)]
        internal static extern IntPtr libmsi_database_new(string path, uint flags, string persist, out IntPtr error);

        [DllImport(Library)]
        internal static extern IntPtr libmsi_query_new(IntPtr database, string sql, out IntPtr error);

        [DllImport(Library)]
        internal static extern bool libmsi_query_execute(IntPtr query, IntPtr record, out IntPtr error);

        [DllImport(Library)]
        internal static extern IntPtr libmsi_query_fetch(IntPtr query, out IntPtr error);

        [DllImport(Library)]
        internal static extern IntPtr libmsi_record_get_string(IntPtr record, uint field);

        [DllImport(Library)]
        internal static extern IntPtr libmsi_summary_info_new(IntPtr database, uint updateCount, out IntPtr error);

        [DllImport(Library)]
        internal static extern IntPtr libmsi_summary_info_get_string(IntPtr summaryInfo, int property, out IntPtr error);

        [DllImport(GObject)]
        internal static extern void g_object_unref(IntPtr obj);

        [DllImport(GLib)]
        private static extern void g_free(IntPtr memory);

        [DllImport(GLib)]
        private static extern void g_error_free(IntPtr error);

        /// <summary>
        /// Copies a string that libmsi allocated for the caller, and frees it.
        /// </summary>
        internal static string TakeString(IntPtr value)
        {
            if (value == IntPtr.Zero)
                return null;
            string result = Marshal.PtrToStringAnsi(value);
            g_free(value);
            return result;
        }

        /// <summary>
        /// Throws when libmsi set a GError (domain, code, message) or gave no object.
        /// </summary>
        internal static void ThrowOnError(IntPtr error, IntPtr result, string message)
        {
            if (error != IntPtr.Zero)
            {
                string detail = Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(error, 8));
                g_error_free(error);
                throw new IOException($"{message} {detail}");
            }
            if (result == IntPtr.Zero)
                throw new IOException(message);
        }
    }
}
