// STAND-IN: not the Data Access Application Block, and not SQL Server. SQL Server can't run here,
// so this SqlHelper runs the library's T-SQL on the SQLite file that the connection string names,
// through Microsoft.Data.Sqlite. The T-SQL that SQLite reads otherwise is rewritten first from the
// parse tree of Microsoft.SqlServer.TransactSql.ScriptDom. Only the members the library calls exist.
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.ApplicationBlocks.Data
{
    public sealed class SqlHelper
    {
        /// <summary>
        /// Runs every statement of the batch and returns a DataSet with a table for each one that
        /// gives a result.
        /// </summary>
        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            DataSet ds = new DataSet();
            // commandType is never read: the text always runs as T-SQL statements on SQLite,
            // whereas the library's SqlHelper sets it on the SqlCommand, so StoredProcedure calls
            // a named procedure.
            Run(connectionString, commandText, commandParameters, command =>
            {
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    if (reader.FieldCount > 0)
                        ds.Tables.Add(Fill(reader, ds.Tables.Count == 0 ? "Table" : "Table" + ds.Tables.Count));
                }
            });
            return ds;
        }

        /// <summary>
        /// Runs every statement of the batch and returns the rows they affected.
        /// </summary>
        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            int affected = 0;
            // Negative counts add nothing, so a batch of only SELECTs gives 0, where
            // SqlCommand.ExecuteNonQuery gives -1 for statements other than INSERT, UPDATE and
            // DELETE.
            Run(connectionString, commandText, commandParameters, command => affected += Math.Max(command.ExecuteNonQuery(), 0));
            return affected;
        }

        private static void Run(string connectionString, string commandText, SqlParameter[] commandParameters, Action<SqliteCommand> execute)
        {
            List<string> statements = Translator.Translate(commandText);
            using (SqliteConnection connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                connection.CreateFunction<string, long, string>("RIGHT", (text, length) =>
                    text == null ? null : text.Length <= length ? text : text.Substring(text.Length - (int)length));
                foreach (string statement in statements)
                {
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = statement;
                        foreach (SqlParameter p in commandParameters ?? new SqlParameter[0])
                            command.Parameters.AddWithValue(p.ParameterName.StartsWith("@") ? p.ParameterName : "@" + p.ParameterName, ToSqlite(p.Value));
                        execute(command);
                    }
                }
            }
        }

        // Binds values as SQL Server keeps them: datetime as text that sorts, bit as 0 or 1.
        private static object ToSqlite(object value)
        {
            if (value == null || value is DBNull)
                return DBNull.Value;
            if (value is DateTime date)
                return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            if (value is bool flag)
                return flag ? 1 : 0;
            if (value is Guid id)
                return id.ToString();
            return value;
        }

        // Each column takes the type that SQL Server's provider gives for its declared type.
        private static DataTable Fill(SqliteDataReader reader, string tableName)
        {
            DataTable table = new DataTable(tableName);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string name = reader.GetName(i);
                for (int n = 1; table.Columns.Contains(name); n++)
                    name = reader.GetName(i) + n;
                string declared = reader.GetDataTypeName(i).ToLowerInvariant().Split('(')[0].Trim();
                Type type = declared == "bit" ? typeof(bool)
                    : declared == "datetime" || declared == "date" ? typeof(DateTime)
                    : declared == "int" ? typeof(int)
                    : declared == "float" ? typeof(double)
                    : typeof(object);
                table.Columns.Add(name, type);
            }
            while (reader.Read())
            {
                object[] values = new object[reader.FieldCount];
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    object raw = reader.GetValue(i);
                    Type type = table.Columns[i].DataType;
                    if (raw is DBNull || type == typeof(object))
                        values[i] = raw;
                    else if (type == typeof(bool))
                        values[i] = raw is string text ? text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToInt64(raw, CultureInfo.InvariantCulture) != 0;
                    else if (type == typeof(DateTime))
                        values[i] = DateTime.Parse(Convert.ToString(raw, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                    else
                        values[i] = Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);
                }
                table.Rows.Add(values);
            }
            return table;
        }

        /// <summary>
        /// Rewrites the T-SQL that SQLite reads otherwise, from the parse tree: SET DATEFORMAT is
        /// dropped, '+' between strings becomes '||', CONVERT(varchar, x, 105) gives dd-mm-yyyy and
        /// CAST of a yyyymmdd string AS Date or Datetime gives that date.
        /// </summary>
        private sealed class Translator : TSqlFragmentVisitor
        {
            private readonly IList<TSqlParserToken> _tokens;
            private readonly Dictionary<int, List<TSqlFragment>> _rewrites = new Dictionary<int, List<TSqlFragment>>();

            private Translator(IList<TSqlParserToken> tokens)
            {
                _tokens = tokens;
            }

            public static List<string> Translate(string commandText)
            {
                TSqlFragment script = new TSql170Parser(true).Parse(new StringReader(commandText), out IList<ParseError> errors);
                // A batch that does not parse throws SqliteException, where the library's
                // SqlHelper would pass on SQL Server's SqlException.
                if (errors.Count > 0)
                    throw new SqliteException(string.Join("; ", errors.Select(e => "Line " + e.Line + ": " + e.Message)), 1);

                Translator translator = new Translator(script.ScriptTokenStream);
                script.Accept(translator);
                List<string> statements = new List<string>();
                foreach (TSqlBatch batch in ((TSqlScript)script).Batches)
                    foreach (TSqlStatement statement in batch.Statements)
                    {
                        if (statement is SetCommandStatement set && set.Commands.All(c => c is GeneralSetCommand g && g.CommandType == GeneralSetCommandType.DateFormat))
                            continue;
                        statements.Add(translator.Render(statement.FirstTokenIndex, statement.LastTokenIndex));
                    }
                return statements;
            }

            public override void Visit(BinaryExpression node)
            {
                if (node.BinaryExpressionType == BinaryExpressionType.Add && (IsString(node.FirstExpression) || IsString(node.SecondExpression)))
                    Rewrite(node);
            }

            public override void Visit(ConvertCall node)
            {
                if (node.Style is IntegerLiteral style && style.Value == "105")
                    Rewrite(node);
            }

            public override void Visit(CastCall node)
            {
                if (node.DataType is SqlDataTypeReference type && (type.SqlDataTypeOption == SqlDataTypeOption.Date || type.SqlDataTypeOption == SqlDataTypeOption.DateTime) && IsString(node.Parameter))
                    Rewrite(node);
            }

            private void Rewrite(TSqlFragment node)
            {
                if (!_rewrites.TryGetValue(node.FirstTokenIndex, out List<TSqlFragment> list))
                    _rewrites[node.FirstTokenIndex] = list = new List<TSqlFragment>();
                list.Add(node);
            }

            private static bool IsString(ScalarExpression expression)
            {
                switch (expression)
                {
                    case StringLiteral _:
                    case LeftFunctionCall _:
                    case RightFunctionCall _:
                        return true;
                    case ParenthesisExpression p:
                        return IsString(p.Expression);
                    case BinaryExpression b:
                        return b.BinaryExpressionType == BinaryExpressionType.Add && (IsString(b.FirstExpression) || IsString(b.SecondExpression));
                    case CastCall c:
                        return IsTextType(c.DataType);
                    case ConvertCall c:
                        return IsTextType(c.DataType);
                    case FunctionCall f:
                        return new[] { "LTRIM", "RTRIM", "SUBSTRING", "UPPER", "LOWER", "REPLACE" }.Contains(f.FunctionName.Value.ToUpperInvariant());
                    default:
                        return false;
                }
            }

            private static bool IsTextType(DataTypeReference type)
            {
                return type is SqlDataTypeReference s && (s.SqlDataTypeOption == SqlDataTypeOption.Char || s.SqlDataTypeOption == SqlDataTypeOption.VarChar
                    || s.SqlDataTypeOption == SqlDataTypeOption.NChar || s.SqlDataTypeOption == SqlDataTypeOption.NVarChar);
            }

            // The text of tokens first..last, with the outermost rewritten node at each token
            // replaced by its SQLite form.
            private string Render(int first, int last)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = first; i <= last; i++)
                {
                    TSqlFragment node = _rewrites.TryGetValue(i, out List<TSqlFragment> list)
                        ? list.Where(n => n.LastTokenIndex <= last).OrderByDescending(n => n.LastTokenIndex).FirstOrDefault()
                        : null;
                    if (node == null)
                    {
                        sb.Append(_tokens[i].Text);
                        continue;
                    }
                    sb.Append(RenderRewrite(node));
                    i = node.LastTokenIndex;
                }
                return sb.ToString();
            }

            private string Render(TSqlFragment node)
            {
                return Render(node.FirstTokenIndex, node.LastTokenIndex);
            }

            private string RenderRewrite(TSqlFragment node)
            {
                switch (node)
                {
                    case BinaryExpression b:
                        return Render(b.FirstExpression) + " || " + Render(b.SecondExpression);
                    case ConvertCall c:
                        return "strftime('%d-%m-%Y', " + Render(c.Parameter) + ")";
                    default:
                        CastCall cast = (CastCall)node;
                        string text = Render(cast.Parameter);
                        string function = ((SqlDataTypeReference)cast.DataType).SqlDataTypeOption == SqlDataTypeOption.Date ? "date" : "datetime";
                        return function + "(substr(" + text + ", 1, 4) || '-' || substr(" + text + ", 5, 2) || '-' || substr(" + text + ", 7, 2))";
                }
            }
        }
    }
}
