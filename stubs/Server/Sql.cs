using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Server;

// The app sends its own T-SQL (AppServiceGet_A/Set/Delete); it runs here on SQLite after this
// small translation. New SQL written by the server takes its values as parameters.
public static class Sql
{
    public static string Translate(string Query)
    {
        string S = Query.Trim().TrimEnd(';');

        // select top N ... → select ... limit N
        var Top = Regex.Match(S, @"\bselect\s+(distinct\s+)?top\s+(\d+)\s+", RegexOptions.IgnoreCase);
        if (Top.Success)
            S = S.Remove(Top.Index, Top.Length).Insert(Top.Index, "select " + Top.Groups[1].Value) + " limit " + Top.Groups[2].Value;

        S = Regex.Replace(S, @"\bn?varchar\s*\(\s*(max|\d+)\s*\)", "text", RegexOptions.IgnoreCase);
        S = Regex.Replace(S, @"\b(inner|left|right)?(\s+outer)?\s+(hash|merge|loop)\s+join\b", " $1$2 join", RegexOptions.IgnoreCase);
        S = Regex.Replace(S, @"\bcontains\s*\(\s*([\w.\[\]]+)\s*,\s*'([^']*)'\s*\)", Contains, RegexOptions.IgnoreCase);
        return S;
    }

    // contains(col, '"a" and "b"') → (col like '%a%' and col like '%b%')
    static string Contains(Match M)
    {
        string Col = M.Groups[1].Value;
        var Parts = new List<string>();
        foreach (Match T in Regex.Matches(M.Groups[2].Value, "\"([^\"]*)\"|\\b(and|or|not)\\b|([^\\s\"]+)", RegexOptions.IgnoreCase))
        {
            if (T.Groups[2].Success) Parts.Add(T.Groups[2].Value.ToLowerInvariant());
            else
            {
                string Word = (T.Groups[1].Success ? T.Groups[1].Value : T.Groups[3].Value).Replace("*", "").Replace("'", "''");
                if (Parts.Count > 0 && Parts[^1] != "and" && Parts[^1] != "or" && Parts[^1] != "not") Parts.Add("and");
                Parts.Add(Col + " like '%" + Word + "%'");
            }
        }
        return Parts.Count == 0 ? "1" : "(" + string.Join(" ", Parts) + ")";
    }

    // Runs a select; returns the rows in the app's format (each value + "[c]", each row + "[r]"),
    // the columns named in Data ("name|type|name|type...") in that order, each formatted by its type.
    public static string Select(SqliteConnection Db, string Query, string Data)
    {
        var Cols = new List<(string Name, string Type)>();
        string[] D = (Data ?? "").Split('|');
        for (int i = 0; i + 1 < D.Length; i += 2) Cols.Add((D[i].Trim(), D[i + 1].Trim()));

        using var Cmd = Db.CreateCommand();
        Cmd.CommandText = Translate(Query);
        using var R = Cmd.ExecuteReader();
        var Index = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        for (int i = R.FieldCount - 1; i >= 0; i--) Index[R.GetName(i)] = i;

        var Sb = new StringBuilder();
        while (R.Read())
        {
            if (Cols.Count == 0)
                for (int i = 0; i < R.FieldCount; i++) Sb.Append(Value(R.GetValue(i), "string")).Append("[c]");
            for (int j = 0; j < Cols.Count; j++)
            {
                int i = Index.TryGetValue(Cols[j].Name, out int k) ? k : j;
                Sb.Append(i < R.FieldCount ? Value(R.GetValue(i), Cols[j].Type) : "").Append("[c]");
            }
            Sb.Append("[r]");
        }
        return Sb.ToString();
    }

    // A stored value as text of the app's type tag.
    public static string Value(object V, string Type)
    {
        if (V == null || V is DBNull) return "";
        switch (Type)
        {
            case "int32":
                return V is double Dv ? ((long)Dv).ToString(CultureInfo.InvariantCulture) : Convert.ToString(V, CultureInfo.InvariantCulture);
            case "double":
                return V is string Sv ? Sv : Convert.ToDouble(V, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture);
            default:
                return Program.Cell(V);
        }
    }

    // A value sent by the app as a parameter of its type tag.
    public static object Param(string V, string Type)
    {
        switch (Type)
        {
            case "int32":
                return long.TryParse(V, NumberStyles.Integer, CultureInfo.InvariantCulture, out long L) ? L : 0L;
            case "double":
                return Program.Double(V);
            case "datetime":
                return DateTime.TryParse(V, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime T)
                    ? T.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) : (object)DBNull.Value;
            default:
                return V ?? "";
        }
    }

    // update Table set the triples of D (Data "col|type|value|..." split) where Query (@w in it = WhereArg).
    public static int Update(SqliteConnection Db, string Table, string Query, IList<string> D, object WhereArg = null)
    {
        using var Cmd = Db.CreateCommand();
        if (WhereArg != null) Cmd.Parameters.AddWithValue("@w", WhereArg);
        var Sets = new List<string>();
        for (int i = 0; i + 2 < D.Count; i += 3)
        {
            Sets.Add("[" + D[i].Trim() + "]=$p" + i);
            Cmd.Parameters.AddWithValue("$p" + i, Param(D[i + 2], D[i + 1].Trim()));
        }
        if (Sets.Count == 0) return 0;
        Cmd.CommandText = "update [" + Table.Trim() + "] set " + string.Join(",", Sets) + (string.IsNullOrWhiteSpace(Query) ? "" : " where " + Translate(Query));
        return Cmd.ExecuteNonQuery();
    }

    public static int Delete(SqliteConnection Db, string Table, string Query)
    {
        using var Cmd = Db.CreateCommand();
        Cmd.CommandText = "delete from [" + Table.Trim() + "]" + (string.IsNullOrWhiteSpace(Query) ? "" : " where " + Translate(Query));
        return Cmd.ExecuteNonQuery();
    }
}
