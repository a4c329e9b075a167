// Stand-in for the maker's ryCommonDb SQL builder (RyQuickSQL), written from the project's calls:
// fields become @-parameters of the insert and update statements it builds.
using System.Collections.Generic;
using System.Linq;

namespace ryCommonDb
{
    public class RyQuickSQL
    {
        public RyQuickSQL(string tableName)
        {
            TableName = tableName;
        }

        public string TableName { get; set; }

        /// <summary>
        /// Fields to write, in the order they were added; each is also a parameter.
        /// </summary>
        internal List<KeyValuePair<string, object>> Fields { get; } = new List<KeyValuePair<string, object>>();

        /// <summary>
        /// Parameters only read by the SQL text, not written.
        /// </summary>
        internal List<KeyValuePair<string, object>> Parameters { get; } = new List<KeyValuePair<string, object>>();

        public void AddField(string name, object value)
        {
            Fields.RemoveAll(f => f.Key == name);
            Fields.Add(new KeyValuePair<string, object>(name, value));
        }

        public void AddParameter(string name, object value)
        {
            name = name.TrimStart('@');
            Parameters.RemoveAll(f => f.Key == name);
            Parameters.Add(new KeyValuePair<string, object>(name, value));
        }

        public void Clear()
        {
            Fields.Clear();
            Parameters.Clear();
        }

        public string GetInsertSQL()
        {
            return "insert into " + TableName + "(" + string.Join(",", Fields.Select(f => f.Key)) + ") values(" + string.Join(",", Fields.Select(f => "@" + f.Key)) + ")";
        }

        public string GetUpdateSQL()
        {
            return "update " + TableName + " set " + string.Join(",", Fields.Select(f => f.Key + "=@" + f.Key));
        }

        /// <summary>
        /// Fields and parameters together, for binding.
        /// </summary>
        internal IEnumerable<KeyValuePair<string, object>> AllParameters()
        {
            return Fields.Concat(Parameters.Where(p => !Fields.Any(f => f.Key == p.Key)));
        }
    }
}
