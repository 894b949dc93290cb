using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces;
using Torritix.GalveVex.Sdk.Common.Utilities.Helpers;
using Torritix.GalveVex.Sdk.Common.Utilities.Logging;
using Torritix.GalveVex.Sdk.Exceptions.DataManager;

namespace Torritix.Client.Framework.Plugin.DataStore
{
    /// <summary>
    /// The agent's data store: an SQLite database (DataStore.sqlite in the agent's data folder).
    /// Table and column names are checked to be plain identifiers; every value goes in as a
    /// parameter. Identifiers, GUIDs and times are stored as text, so they read back as strings.
    /// </summary>
    [Plugin(Id, Name)]
    public sealed class DataStorePlugin : IAgentPlugin, IDataStorePlugin, IInitializationNotificationSupport, IDisposable
    {
        private const string Id = "{024189cd-e1fe-49a9-b07e-e0d9ac262945}";
        private const string Name = "Data Store Plugin";
        private const string VersionsTable = "TableVersions";
        private static readonly Regex Identifier = new Regex("^[A-Za-z_][A-Za-z0-9_]*$");
        private static readonly string[] Comparisons = { "=", "<>", "!=", "<", "<=", ">", ">=", "LIKE" };
        private static readonly string[] LogicalOperators = { "AND", "OR" };

        private readonly IDtpLog _log = DtpLog.Create("DataStore");
        private readonly string _path;
        private readonly object _sync = new object();
        private readonly ConcurrentDictionary<RegisteredObject, string> _tables = new ConcurrentDictionary<RegisteredObject, string>();
        private readonly InitializationNotificationSupport _notificationSupport;
        private SqliteConnection _connection;

        public DataStorePlugin(IAgent agent)
        {
            _path = Path.Combine(agent.AgentDataDirectory ?? AppDomain.CurrentDomain.BaseDirectory, "DataStore.sqlite");
            _notificationSupport = new InitializationNotificationSupport(this, _log, new Func<bool>[] { () => _connection != null });
            _notificationSupport.InitializationStateNotification += (s, e) => InitializationStateNotification?.Invoke(s, e);
        }

        public event EventHandler<InitializationStateEventArgs> InitializationStateNotification;

        public AgentPluginInfo GetAgentPluginInfo() => new AgentPluginInfo
        {
            PluginName = Name,
            PluginGuid = new Guid(Id),
            PluginVersion = "2.1.9.7434",
            PluginDescription = "Keeps the agent's tables",
            PluginApiVersion = "2.1.9.7434",
            PluginEnabled = true
        };

        public void OnStartPlugin()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = _path }.ToString());
            connection.Open();
            Execute(connection, $"CREATE TABLE IF NOT EXISTS {VersionsTable} (Name TEXT PRIMARY KEY, Version TEXT NOT NULL)");
            lock (_sync)
            {
                _connection = connection;
            }

            _log.Info($"Data store {_path} open");
            if (_notificationSupport.InitializationConditionsMet())
            {
                _notificationSupport.SignalInitialization();
            }
        }

        public void OnStopPlugin() => Dispose();

        public void Dispose()
        {
            lock (_sync)
            {
                _connection?.Dispose();
                _connection = null;
            }
        }

        public ValueTask<InitializationState> GetCurrentInitializationStateAsync() => _notificationSupport.GetCurrentInitializationStateAsync();

        public Task<RegisteredObject> CreateTableReferenceAsync(string tableName, VersionInfo version, ColumnInfo[] columns,
            CreationDisposition disposition, CancellationToken ct) => Run(connection =>
        {
            CheckIdentifier(tableName);
            string stored = (string)Execute(connection, $"SELECT Version FROM {VersionsTable} WHERE Name = $name", c => c.ExecuteScalar(),
                new SqliteParameter("$name", tableName));
            if (stored != null && disposition == CreationDisposition.RecreateIfNecessary && stored != version.ToString())
            {
                _log.Info($"Table {tableName} is version {stored}, recreated as {version}");
                Execute(connection, $"DROP TABLE IF EXISTS {tableName}");
            }

            string columnsSql = string.Join(", ", columns.Select(column => $"{CheckIdentifier(column.Name)} {SqlType(column.Type)}{Constraints(column.Constraint)}"));
            Execute(connection, $"CREATE TABLE IF NOT EXISTS {tableName} ({columnsSql})");
            Execute(connection, $"INSERT OR REPLACE INTO {VersionsTable} (Name, Version) VALUES ($name, $version)",
                new SqliteParameter("$name", tableName), new SqliteParameter("$version", version.ToString()));

            var reference = _tables.FirstOrDefault(pair => pair.Value == tableName).Key ?? new RegisteredObject();
            _tables[reference] = tableName;
            return reference;
        });

        public Task<int> CreateRecordByReferenceAsync(RegisteredObject table, IDbDataParameter[] cells, CancellationToken ct) => Run(connection =>
        {
            SqliteParameter[] parameters = Bind(cells);
            return Execute(connection, $"INSERT INTO {TableOf(table)} ({string.Join(", ", cells.Select(c => CheckIdentifier(c.ParameterName)))}) " +
                $"VALUES ({string.Join(", ", parameters.Select(p => p.ParameterName))})", parameters);
        });

        public Task<DataSet> ReadRecordByReferenceAsync(RegisteredObject table, (IDbDataParameter parameter, string comparison)[] conditions,
            string logicalOperator, CancellationToken ct) => Run(connection =>
        {
            conditions = conditions ?? new (IDbDataParameter, string)[0];
            SqliteParameter[] parameters = Bind(conditions.Select(c => c.parameter).ToArray());
            string where = string.Join($" {Check(logicalOperator ?? "AND", LogicalOperators)} ",
                conditions.Select((c, i) => $"{CheckIdentifier(c.parameter.ParameterName)} {Check(c.comparison, Comparisons)} {parameters[i].ParameterName}"));
            string tableName = TableOf(table);
            return Execute(connection, $"SELECT * FROM {tableName}" + (where.Length > 0 ? " WHERE " + where : ""), command =>
            {
                var result = new DataTable(tableName);
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        result.Columns.Add(reader.GetName(i), typeof(object));
                    }

                    var values = new object[reader.FieldCount];
                    while (reader.Read())
                    {
                        reader.GetValues(values);
                        result.Rows.Add(values);
                    }
                }

                var dataSet = new DataSet();
                dataSet.Tables.Add(result);
                return dataSet;
            }, parameters);
        });

        public Task<int> UpdateRecordByReferenceAsync(RegisteredObject table, IDbDataParameter key, IDbDataParameter[] values, CancellationToken ct) => Run(connection =>
        {
            SqliteParameter[] parameters = Bind(values.Concat(new[] { key }).ToArray());
            string assignments = string.Join(", ", values.Select((v, i) => $"{CheckIdentifier(v.ParameterName)} = {parameters[i].ParameterName}"));
            return Execute(connection, $"UPDATE {TableOf(table)} SET {assignments} WHERE {CheckIdentifier(key.ParameterName)} = {parameters.Last().ParameterName}", parameters);
        });

        public Task<int> DeleteRecordByReferenceAsync(RegisteredObject table, IDbDataParameter parameter, string comparison,
            IDbDataParameter secondParameter, string secondComparison, string logicalOperator, CancellationToken ct) => Run(connection =>
        {
            IDbDataParameter[] given = secondParameter == null ? new[] { parameter } : new[] { parameter, secondParameter };
            SqliteParameter[] parameters = Bind(given);
            string where = $"{CheckIdentifier(parameter.ParameterName)} {Check(comparison, Comparisons)} {parameters[0].ParameterName}";
            if (secondParameter != null)
            {
                where += $" {Check(logicalOperator ?? "AND", LogicalOperators)} {CheckIdentifier(secondParameter.ParameterName)} {Check(secondComparison, Comparisons)} {parameters[1].ParameterName}";
            }

            return Execute(connection, $"DELETE FROM {TableOf(table)} WHERE {where}", parameters);
        });

        /// <summary>A parameter for the named column, its value in the form the store keeps.</summary>
        public Task<IDbDataParameter> CreateParameterAsync(string name, object value, DbType dbType, CancellationToken ct) =>
            Task.FromResult<IDbDataParameter>(new SqliteParameter(CheckIdentifier(name), ToStored(value)));

        public Task<DateTimeOffset> ParseDateTimeDbFormatAsync(string value, CancellationToken ct) =>
            Task.FromResult(DateTimeOffset.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));

        private static object ToStored(object value)
        {
            switch (value)
            {
                case null: return DBNull.Value;
                case DateTimeOffset time: return time.ToString("o", CultureInfo.InvariantCulture);
                case DateTime time: return time.ToString("o", CultureInfo.InvariantCulture);
                case Guid guid: return guid.ToString("B");
                case TimeSpan span: return span.ToString("c", CultureInfo.InvariantCulture);
                case Enum enumValue: return Convert.ToInt64(enumValue);
                case string _:
                case byte[] _:
                case bool _:
                case double _:
                case float _:
                case decimal _:
                    return value;
                default:
                    return value is IConvertible ? Convert.ToInt64(value) : value.ToString();
            }
        }

        private static SqliteParameter[] Bind(IDbDataParameter[] given) =>
            given.Select((p, i) => new SqliteParameter("$p" + i, p.Value ?? DBNull.Value)).ToArray();

        private Task<T> Run<T>(Func<SqliteConnection, T> action)
        {
            try
            {
                lock (_sync)
                {
                    return Task.FromResult(action(_connection ?? throw new DataStoreException("The data store is not open")));
                }
            }
            catch (Exception e) when (e is SqliteException || e is ArgumentException)
            {
                return Task.FromException<T>(new DataStoreException(e));
            }
            catch (DataStoreException e)
            {
                return Task.FromException<T>(e);
            }
        }

        private static int Execute(SqliteConnection connection, string sql, params SqliteParameter[] parameters) =>
            Execute(connection, sql, c => c.ExecuteNonQuery(), parameters);

        private static T Execute<T>(SqliteConnection connection, string sql, Func<SqliteCommand, T> run, params SqliteParameter[] parameters)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.Parameters.AddRange(parameters);
                return run(command);
            }
        }

        private string TableOf(RegisteredObject table) =>
            table != null && _tables.TryGetValue(table, out string name) ? name : throw new DataStoreException("Unknown table reference");

        private static string CheckIdentifier(string name) =>
            name != null && Identifier.IsMatch(name) ? name : throw new ArgumentException($"'{name}' is not a table or column name");

        private static string Check(string word, string[] allowed) =>
            allowed.Contains(word?.Trim().ToUpperInvariant()) ? word.Trim().ToUpperInvariant() : throw new ArgumentException($"'{word}' is not allowed here");

        private static string SqlType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(byte[]))
            {
                return "BLOB";
            }

            if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
            {
                return "REAL";
            }

            return type.IsPrimitive || type.IsEnum ? "INTEGER" : "TEXT";
        }

        private static string Constraints(ColumnConstraint constraint) =>
            (constraint.HasFlag(ColumnConstraint.PrimaryKey) ? " PRIMARY KEY" : "") +
            (constraint.HasFlag(ColumnConstraint.Unique) ? " UNIQUE" : "") +
            (constraint.HasFlag(ColumnConstraint.NotNull) ? " NOT NULL" : "");
    }
}
