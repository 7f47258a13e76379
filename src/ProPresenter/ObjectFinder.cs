/*
 * Serves the object library from a SQLite file, building that file once from the bundled SQL
 * assets. Every query goes through Query, which first calls EnsureDatabase, then opens its own
 * unpooled connection, binds parameters and hands each row to a callback that fills a list or an
 * item. The two public GetObjects overloads differ only in their WHERE clause. They share the zone
 * and limit handling of the private overload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;

namespace ProPresenter
{
    // The object library: categories, subcategories and objects in the SQLite database App.DBFile,
    // made on first use from the SQL text assets.
    public class ObjectFinder
    {
        /// <summary>
        /// GetObjects returns a single entry with this name and zero ids instead of an empty list.
        /// </summary>
        const string NoResults = "No results found";
        /// <summary>
        /// These are executed in this order inside one transaction.
        /// </summary>
        static readonly string[] SqlAssets = { "objects_schema.sql", "objects_data.sql" };

        static readonly ObjectFinder _instance = new ObjectFinder();
        public static ObjectFinder Instance { get { return _instance; } }

        /// <summary>
        /// Serializes EnsureDatabase so that two threads cannot build the file at once; the queries
        /// themselves are not locked.
        /// </summary>
        readonly object _lock = new object();

        // True when App.DBFile holds the library, making it from the assets when missing.
        public bool EnsureDatabase()
        {
            lock (_lock)
            {
                try
                {
                    string db = App.DBFile;
                    // The file's existence alone counts as a built library; its contents are not
                    // checked.
                    if (File.Exists(db)) return true;
                    Directory.CreateDirectory(Path.GetDirectoryName(db));
                    // The library is built in a side file and renamed after the commit, so
                    // App.DBFile only appears once it is complete. A failed build leaves just the
                    // side file, which the next attempt deletes.
                    string temp = db + ".new";
                    if (File.Exists(temp)) File.Delete(temp);
                    using (SqliteConnection connection = Open(temp))
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        command.Transaction = transaction;
                        foreach (string asset in SqlAssets)
                        {
                            // Each asset's whole text becomes one command text, and a single
                            // ExecuteNonQuery runs every statement in it.
                            command.CommandText = ReadAsset(asset);
                            command.ExecuteNonQuery();
                        }
                        transaction.Commit();
                    }
                    // The rename happens only after the using block has closed the connection.
                    File.Move(temp, db);
                    return true;
                }
                catch
                {
                    // Any failure, from a missing asset to a bad statement, reports false, and
                    // Query then runs nothing.
                    return false;
                }
            }
        }

        static string ReadAsset(string name)
        {
            // When no context has been seen yet, the assets are read from an Assets folder beside
            // the running program.
            Stream stream = App._lastcontext != null
                ? App._lastcontext.Assets.Open(name)
                : File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", name));
            using (StreamReader reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        static SqliteConnection Open(string file)
        {
            // Pooling is off so that disposing a connection really closes the file, which the
            // rename in EnsureDatabase relies on.
            var builder = new SqliteConnectionStringBuilder { DataSource = file, Pooling = false };
            var connection = new SqliteConnection(builder.ToString());
            connection.Open();
            return connection;
        }

        // Runs a query on the library (made first if needed); read is called once per row.
        void Query(string sql, Action<SqliteCommand> bind, Action<SqliteDataReader> read)
        {
            // With no library the row callback never runs, so callers return their empty results.
            if (!EnsureDatabase()) return;
            using (SqliteConnection connection = Open(App.DBFile))
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                if (bind != null) bind(command);
                using (SqliteDataReader reader = command.ExecuteReader())
                    while (reader.Read()) read(reader);
            }
        }

        // The categories by name; without bIncludeEmpty only those holding objects.
        public List<LandscapeCategory> GetCategoryList(bool bIncludeEmpty)
        {
            var list = new List<LandscapeCategory>();
            // When @all is true the WHERE always holds; when it is false, only categories with at
            // least one object in one of their subcategories are kept.
            Query("SELECT c.id, c.name FROM categories c WHERE @all OR EXISTS (SELECT 1 FROM objects o " +
                  "JOIN subcategories s ON s.id = o.subcategory_id WHERE s.category_id = c.id) ORDER BY c.name",
                cmd => cmd.Parameters.AddWithValue("@all", bIncludeEmpty),
                r => list.Add(new LandscapeCategory { Id = r.GetInt32(0), CategoryName = r.GetString(1) }));
            return list;
        }

        // The subcategories of a category by name, each with its number of objects.
        public List<LandscapeSubCategory> GetSubCategoryList(int categoryId)
        {
            var list = new List<LandscapeSubCategory>();
            // The correlated count gives 0 for an empty subcategory, which is still listed.
            Query("SELECT s.id, s.category_id, s.name, (SELECT COUNT(*) FROM objects o WHERE o.subcategory_id = s.id) " +
                  "FROM subcategories s WHERE s.category_id = @cat ORDER BY s.name",
                cmd => cmd.Parameters.AddWithValue("@cat", categoryId),
                r => list.Add(new LandscapeSubCategory
                {
                    SubCategoryId = r.GetInt32(0),
                    CategoryId = r.GetInt32(1),
                    SubCategoryName = r.GetString(2),
                    Count = r.GetInt32(3)
                }));
            return list;
        }

        // The objects of a subcategory growing in any of the zones ("1,3,10"; empty: all zones).
        public List<LandscapeObject> GetObjects(LandscapeSubCategory subCategory, string zones, string limit)
        {
            return GetObjects("o.subcategory_id = @sub", cmd => cmd.Parameters.AddWithValue("@sub", subCategory.SubCategoryId), zones, limit);
        }

        // The objects whose common or botanical name contains the search, in any of the zones.
        public List<LandscapeObject> GetObjects(string search, string zones, string limit)
        {
            // Both sides go through lower(), so "Oak" finds "oak"; the search is trimmed before it
            // is bound.
            return GetObjects("(instr(lower(o.common), lower(@search)) > 0 OR instr(lower(o.botanical), lower(@search)) > 0)",
                cmd => cmd.Parameters.AddWithValue("@search", (search ?? string.Empty).Trim()), zones, limit);
        }

        List<LandscapeObject> GetObjects(string where, Action<SqliteCommand> bind, string zones, string limit)
        {
            var list = new List<LandscapeObject>();
            var zoneList = new List<string>();
            // Blank pieces are dropped, so " 1, ,3" gives ["1","3"], while null or "" gives no
            // zone filter.
            foreach (string zone in (zones ?? string.Empty).Split(','))
                if (zone.Trim().Length > 0) zoneList.Add(zone.Trim());
            int max;
            // A missing, non-numeric or non-positive limit becomes -1, which SQLite's LIMIT treats
            // as no limit; "25" gives 25.
            if (!int.TryParse(limit, out max) || max <= 0) max = -1;

            string sql = "SELECT o.id, o.common, o.botanical, o.picture_id, o.image_url, o.thumb_url FROM objects o WHERE " + where;
            if (zoneList.Count > 0)
            {
                var terms = new List<string>();
                for (int i = 0; i < zoneList.Count; i++)
                    terms.Add("instr(',' || o.zones || ',', ',' || @z" + i + " || ',') > 0");
                sql += " AND (" + string.Join(" OR ", terms) + ")";
            }
            sql += " ORDER BY o.common LIMIT @limit";

            Query(sql, cmd =>
            {
                // The caller's WHERE parameters are bound first, then one parameter per zone, then
                // the limit.
                bind(cmd);
                for (int i = 0; i < zoneList.Count; i++) cmd.Parameters.AddWithValue("@z" + i, zoneList[i]);
                cmd.Parameters.AddWithValue("@limit", max);
            }, r => list.Add(new LandscapeObject
            {
                ObjectID = r.GetInt32(0),
                Name = r.GetString(1),
                Botanical = r.GetString(2),
                PictureID = r.GetInt32(3),
                RemoteImageUrl = r.GetString(4),
                ThumbnailUrl = r.GetString(5)
            }));

            if (list.Count == 0) list.Add(new LandscapeObject { Name = NoResults });
            return list;
        }

        // Fills item with the object's details: by objectId, else by common name (in the category
        // and subcategory ids given, -1 for any).
        public void GetObjectInfo(ObjectsInfoItem item, int objectId, string common, int categoryId, int subCategoryId)
        {
            if (item == null) return;
            // A positive objectId picks the row by id; otherwise the common name decides, and -1
            // in categoryId or subCategoryId turns that filter off.
            string where = objectId > 0
                ? "o.id = @id"
                : "o.common = @common AND (@cat < 0 OR c.id = @cat) AND (@sub < 0 OR s.id = @sub)";
            try
            {
                Query("SELECT c.name, s.name, o.zones, o.color, o.soil, o.description, o.contributor FROM objects o " +
                      "JOIN subcategories s ON s.id = o.subcategory_id JOIN categories c ON c.id = s.category_id WHERE " + where + " LIMIT 1",
                    cmd =>
                    {
                        // All four values are bound whichever condition was chosen.
                        cmd.Parameters.AddWithValue("@id", objectId);
                        cmd.Parameters.AddWithValue("@common", common ?? string.Empty);
                        cmd.Parameters.AddWithValue("@cat", categoryId);
                        cmd.Parameters.AddWithValue("@sub", subCategoryId);
                    },
                    r =>
                    {
                        // Because of LIMIT 1, at most one row fills item; with no match, item
                        // keeps the values it already had.
                        item.Category = r.GetString(0);
                        item.Subcategory = r.GetString(1);
                        item.Zone = r.GetString(2);
                        item.Color = r.GetString(3);
                        item.Soil = r.GetString(4);
                        item.Description = r.GetString(5);
                        item.ImageContributor = r.GetString(6);
                    });
            }
            catch
            {
            }
        }
    }
}
