using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.GalveVex.Sdk.Common.Utilities.Helpers;

namespace Torritix.GalveVex.Sdk.Common.PluginInterfaces
{
    /// <summary>
    /// The agent's database: tables named by their owners, reached through the reference
    /// <see cref="CreateTableReferenceAsync"/> hands out; values go in as parameters.
    /// </summary>
    public interface IDataStorePlugin : IFrameworkPlugin
    {
        /// <summary>Creates or opens the table as the disposition says; returns its reference.</summary>
        Task<RegisteredObject> CreateTableReferenceAsync(string tableName, VersionInfo version, ColumnInfo[] columns,
            CreationDisposition disposition, CancellationToken ct);

        /// <summary>Inserts one row of the cells; returns the number of rows added.</summary>
        Task<int> CreateRecordByReferenceAsync(RegisteredObject table, IDbDataParameter[] cells, CancellationToken ct);

        /// <summary>
        /// Reads the rows whose columns (parameter names) compare to the values with the operators,
        /// the conditions joined by the logical operator (AND when null); every row when there is
        /// no condition. The rows are in the first table of the result.
        /// </summary>
        Task<DataSet> ReadRecordByReferenceAsync(RegisteredObject table, (IDbDataParameter parameter, string comparison)[] conditions,
            string logicalOperator, CancellationToken ct);

        /// <summary>Sets the values in the rows whose key column equals the key; returns the number of rows changed.</summary>
        Task<int> UpdateRecordByReferenceAsync(RegisteredObject table, IDbDataParameter key, IDbDataParameter[] values, CancellationToken ct);

        /// <summary>
        /// Deletes the rows matching the condition, or both conditions joined by the logical
        /// operator; returns the number of rows deleted.
        /// </summary>
        Task<int> DeleteRecordByReferenceAsync(RegisteredObject table, IDbDataParameter parameter, string comparison,
            IDbDataParameter secondParameter, string secondComparison, string logicalOperator, CancellationToken ct);

        Task<IDbDataParameter> CreateParameterAsync(string name, object value, DbType dbType, CancellationToken ct);

        /// <summary>Reads a date and time as the store writes it.</summary>
        Task<DateTimeOffset> ParseDateTimeDbFormatAsync(string value, CancellationToken ct);
    }

    /// <summary>Version of a table's layout.</summary>
    public sealed record VersionInfo(int Major, int Minor, int Build, int Revision)
    {
        public override string ToString() => $"{Major}.{Minor}.{Build}.{Revision}";
    }

    [Flags]
    public enum ColumnConstraint
    {
        None = 0,
        NotNull = 1,
        Unique = 2,
        PrimaryKey = 4
    }

    public sealed record ColumnInfo(string Name, Type Type, ColumnConstraint Constraint);

    public enum CreationDisposition
    {
        /// <summary>Creates the table when missing; opens it as it is otherwise.</summary>
        CreateNewOrOpenExisting,

        /// <summary>Opens the table when its version matches; otherwise creates it anew, dropping its rows.</summary>
        RecreateIfNecessary
    }
}
