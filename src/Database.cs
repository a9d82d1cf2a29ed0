/*
 * Persists settings, groups, authors, series, chapters, colour themes and a queue of ids to fetch
 * in one SQLite file, through a single connection opened by Init, which every other instance
 * method uses. Five dictionaries act as read-through caches: Get methods look in the cache first,
 * then query and store the built object. Save methods for settings, groups, authors, series and
 * chapters run an UPDATE followed by an INSERT that fires only when the UPDATE changed no row,
 * then cache the object they were given. Dates are written as UTC strings in TimeFormat and read
 * back through DateTimeParse. Deleting a series also deletes its chapters and removes their ids
 * and its own from the fetch queue.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace PoliteMangadexDL {
  public class Database {
    public const string VERSION = "5.3";
    public const string TimeFormat = "yyyy-MM-dd HH:mm:ss";
    /// <summary>
    /// Null until Init opens it and again after Close. Commands built while it is null have no
    /// connection to run on.
    /// </summary>
    public SqliteConnection? _conn = null;

    /// <summary>
    /// Filled by SaveSetting and by GetSetting, which also caches the default it returned for a key
    /// with no stored value.
    /// </summary>
    readonly Dictionary<string, string>       _settings = new Dictionary<string, string>();
    /// <summary>
    /// Entries are added by the Get and Save methods and handed out by reference. Changing a
    /// returned object changes what later lookups return, even before it is saved.
    /// </summary>
    readonly Dictionary<string, Group>        _groups   = new Dictionary<string, Group>();
    readonly Dictionary<string, Author>       _authors  = new Dictionary<string, Author>();
    readonly Dictionary<string, Series>       _series   = new Dictionary<string, Series>();
    readonly Dictionary<string, Chapter>      _chapters = new Dictionary<string, Chapter>();

    /// <summary>
    /// Stored in the fetch table as its integer value, so the order of these members decides what
    /// existing rows mean.
    /// </summary>
    public enum eFetchType
    {
      SERIES,
      AUTHOR,
      GROUP,
      COVER,
    }

    /// <summary>
    /// In-memory form of one tgroup row. A row with an empty id stands for chapters saved with no
    /// group.
    /// </summary>
    public class Group
    {
      public string id     = "<unknown>";
      public string? name  = null;
      public bool   ignore = false;
      public bool   fake   = false;
      public bool   deleted= false;
      public int    fakeCnt = 0;
    }

    public class Author
    {
      public string id         = "<unknown>";
      public string? name      = null;
      public bool  favorite    = false;
      public bool  ignore      = false;
      public bool  deleted     = false;
    }

    public class Language {
      public int id;
      public string full   = "";
      public string abbrev = "";
    }

    /// <summary>
    /// In-memory form of one series row. authors and artists are id lists kept as comma-joined
    /// strings, saveName goes to the format column and imageId to imageName. The cover bytes in the
    /// image column are handled only by SaveSeriesImage and GetSeriesImage.
    /// </summary>
    public class Series 
    {
      public string id          = "<unknown>";
      public string? name       = null;
      public string? forceName  = null;
      public DateTime lastUpdate;
      public DateTime lastCheck;
      public bool favorite      = false;
      public List<string> authors = new List<string>();
      public List<string> artists = new List<string>();
      public string? imageId    = null;
      public bool   fixedImage  = false;
      public int    priority    = 0;
      public bool   h           = false;
      public string? saveName   = null;
      public bool   nameWarn    = false;
      public bool   oneshot     = false;
      /// <summary>
      /// forceName wins over name, and null or whitespace-only values count as missing. With
      /// forceName "  " and name "Foo" the result is "Foo", and with both missing it is "(New
      /// Series)".
      /// </summary>
      public string showName    { get {
                                    if (!string.IsNullOrWhiteSpace(forceName))
                                      return forceName!;
                                    if (!string.IsNullOrWhiteSpace(name))
                                      return name!;
                                    return "(New Series)";
                                  } }
    }

    /// <summary>
    /// In-memory form of one chapter row. group is stored in the tgroup column, and baseUrl is not
    /// written by SaveChapter.
    /// </summary>
    public class Chapter
    {
      public string id      = "<unknown>";
      public string? series = null;
      public string? title  = null;
      public string? volume = null;
      public string? chapter= null;
      public string? group  = null;
      public string? language=null;
      public DateTime time;
      public bool  got      = false;
      public string? baseUrl= null;
    }

    /// <summary>
    /// One theme row. fgbg is kept in the table's "which" column.
    /// </summary>
    public class ThemeItem
    {
      public string? item;
      public string? fgbg;
      public string? colType;
      public string? color;
    }

    // Hashset of all supported languages
    public static readonly HashSet<Language> Languages = new HashSet<Language>{
      new Language{id=19, abbrev="sa", full="Arabic"}, new Language{id=22, abbrev="bd", full="Bengali"}, new Language{id=14, abbrev="bg", full="Bulgarian"}, new Language{id=37, abbrev="mm", full="Burmese"}, new Language{id=33, abbrev="ct", full="Catalan"}, new Language{id=21, abbrev="cn", full="Chinese (Simp)"}, new Language{id=35, abbrev="hk", full="Chinese (Trad)"}, new Language{id=24, abbrev="cz", full="Czech"}, new Language{id=20, abbrev="dk", full="Danish"}, new Language{id=5, abbrev="nl", full="Dutch"}, new Language{id=1, abbrev="en", full="English"}, new Language{id=34, abbrev="ph", full="Filipino"}, new Language{id=11, abbrev="fi", full="Finnish"}, new Language{id=10, abbrev="fr", full="French"}, new Language{id=8, abbrev="de", full="German"}, new Language{id=13, abbrev="gr", full="Greek"}, new Language{id=39, abbrev="il", full="Hebrew"}, new Language{id=40, abbrev="in", full="Hindi"}, new Language{id=9, abbrev="hu", full="Hungarian"}, new Language{id=27, abbrev="id", full="Indonesian"}, new Language{id=6, abbrev="it", full="Italian"}, new Language{id=2, abbrev="jp", full="Japanese"}, new Language{id=28, abbrev="kr", full="Korean"}, new Language{id=38, abbrev="lt", full="Lithuanian"}, new Language{id=31, abbrev="my", full="Malay"}, new Language{id=25, abbrev="mn", full="Mongolian"}, new Language{id=42, abbrev="no", full="Norwegian"}, new Language{id=30, abbrev="ir", full="Persian"}, new Language{id=3, abbrev="pl", full="Polish"}, new Language{id=16, abbrev="br", full="Portuguese (Br)"}, new Language{id=17, abbrev="pt", full="Portuguese (Pt)"}, new Language{id=23, abbrev="ro", full="Romanian"}, new Language{id=7, abbrev="ru", full="Russian"}, new Language{id=4, abbrev="rs", full="Serbo-Croatian"}, new Language{id=15, abbrev="es", full="Spanish (Es)"}, new Language{id=29, abbrev="mx", full="Spanish (LATAM)"}, new Language{id=18, abbrev="se", full="Swedish"}, new Language{id=32, abbrev="th", full="Thai"}, new Language{id=26, abbrev="tr", full="Turkish"}, new Language{id=36, abbrev="ua", full="Ukrainian"}, new Language{id=12, abbrev="vn", full="Vietnamese"} };
    /// <summary>
    /// ToDictionary throws on a repeated key while the class is being initialised. The ids,
    /// abbreviations and full names in Languages must therefore each be unique.
    /// </summary>
    public static readonly Dictionary<int, Language> LanguageIdMap = Languages.ToDictionary( l => l.id, l => l );
    public static Dictionary<string, Language> LanguageAbbrevMap = Languages.ToDictionary( l => l.abbrev, l => l );
    public static readonly Dictionary<string, Language> LanguageFullMap = Languages.ToDictionary( l => l.full, l => l );

    /// <summary>
    /// Tries the fixed TimeFormat (as UTC, given back in local time) first, then a culture-dependent
    /// general parse. If both fail it returns Global.NoTime instead of throwing.
    /// </summary>
    public static DateTime DateTimeParse( string str ) {
      DateTime res;
      // The fixed-offset suffix lets the exact " z" format read the stored text as UTC. For
      // example "2020-01-02 03:04:05" becomes "2020-01-02 03:04:05 +0", 03:04:05 UTC, which
      // DateTimeStyles.None hands back converted to local time.
      str += " +0";
      if ( DateTime.TryParseExact( str, TimeFormat + " z", CultureInfo.InvariantCulture, DateTimeStyles.None, out res ) )
        return res;
      // The fallback parses the string with the appended suffix, using the current culture.
      if ( DateTime.TryParse( str, out res ) )
        return res;
      
      return Global.NoTime;
    }

    /// <summary>
    /// An id missing from LanguageIdMap gives an empty string rather than an exception;
    /// GetLanguageFull below works the same way.
    /// </summary>
    public static string GetLanguageAbbrev( int id ) {
      if ( LanguageIdMap.TryGetValue( id, out Language? l) )
        return l.abbrev;
      return "";
    }
    public static string GetLanguageFull( int id ) {
      if ( LanguageIdMap.TryGetValue( id, out Language? l) )
        return l.full;
      return "";
    }

    /// <summary>
    /// Must run before any other instance method. A missing file, including its directory, is
    /// created empty and then gets the full schema, and an existing file has missing columns and
    /// tables added. readOnly adds Mode=ReadOnly to the connection string.
    /// </summary>
    public void Init( string filename, bool readOnly = false ) {
      bool newdb = false;
      if ( !File.Exists(filename) ) {
        string? dir = Path.GetDirectoryName(filename);
        if ( dir != null )
          Directory.CreateDirectory(dir);
        File.WriteAllBytes(filename, Array.Empty<byte>());
        newdb = true;
      }
      _conn = new SqliteConnection("Data Source=" + filename + ";" + (readOnly ? "Mode=ReadOnly;" : ""));
      _conn.Open();

      // Write-ahead logging. Trim and Close later checkpoint and truncate the -wal file that this
      // mode keeps beside the database.
      using var initCmd = new SqliteCommand("PRAGMA journal_mode=WAL", _conn);
      initCmd.ExecuteNonQuery();
      if ( newdb ) {
        // Creates all eight tables on a fresh file. settings has to exist before SaveSetting below
        // can store dbVersion.
        foreach ( string c in new List<string>(8){ CreateSettingsTableCmd, CreateGroupTableCmd, CreateSeriesTableCmd, CreateChapterTableCmd, CreateThemeTableCmd, CreateFetchTableCmd, CreateAuthorTableCmd, CreateBadServersTableCmd } ) {
          using var cmd = new SqliteCommand(c, _conn);
          cmd.ExecuteNonQuery();
        }
        SaveSetting( "dbVersion", VERSION );
      } else {
        // GetTableInfo returns an empty map for a missing table, so each check below fails and
        // tries an ALTER. DebugCmd swallows any error from it.
        var infoSeries = GetTableInfo("series");
        if ( !infoSeries.ContainsKey("format") )
          DebugCmd( "ALTER TABLE series ADD COLUMN format VARCHAR" );
        if ( !infoSeries.ContainsKey("lastCheck") )
          DebugCmd( "ALTER TABLE series ADD COLUMN lastCheck VARCHAR" );
        if ( !infoSeries.ContainsKey("nameWarn") )
          DebugCmd( "ALTER TABLE series ADD COLUMN nameWarn BOOL");
        if ( !infoSeries.ContainsKey("oneshot") )
          DebugCmd( "ALTER TABLE series ADD COLUMN oneshot BOOL");
        var infoGroup = GetTableInfo("tgroup");
        // A table without fake also gets the deleted column and a regetAllGroups setting. The
        // setting is inserted directly, so the _settings cache is not updated here.
        if ( !infoGroup.ContainsKey("fake") ) {
          DebugCmd( "INSERT INTO settings ( key, value ) VALUES ( 'regetAllGroups', 'yes' )" );
          DebugCmd( "ALTER TABLE tgroup ADD COLUMN fake BOOL" );
          DebugCmd( "ALTER TABLE tgroup ADD COLUMN deleted BOOL" );
        }
        if ( !infoGroup.ContainsKey("fakeCnt") )
          DebugCmd( "ALTER TABLE tgroup ADD COLUMN fakeCnt INTEGER" );
        var infoAuthor = GetTableInfo("author");
        if ( !infoAuthor.ContainsKey("ignore") )
          DebugCmd( "ALTER TABLE author ADD COLUMN ignore BOOL" );
        if ( !infoAuthor.ContainsKey("deleted") )
          DebugCmd( "ALTER TABLE author ADD COLUMN deleted BOOL" );

        // Makes sure the empty-id placeholder group exists in an older database. SaveChapter
        // writes "" into tgroup for chapters without a group, and GetAllGroups skips this row.
        if ( GetGroup( "" ) == null )
            SaveGroup( new Group { id = "", ignore = false, fake = false, deleted = false, fakeCnt = 0, name = "" } );

        if ( GetTableInfo("badservers").Count == 0 ) {
          using var cmd = new SqliteCommand(CreateBadServersTableCmd, _conn);
          cmd.ExecuteNonQuery();
        }
      }
    }
    /// <summary>
    /// Runs only when chapter still has a langId column. For each known language it copies the
    /// abbreviation into language, all within one transaction. A failure for one id is logged and
    /// the loop goes on, and the langId column is left in place.
    /// </summary>
    public void LanguageConvert() {
      if ( !GetTableInfo( "chapter" ).ContainsKey("langId") )
        return;

      var trans = BeginTransaction();
      using ( var cmd = new SqliteCommand( "UPDATE chapter SET language=@language WHERE langId=@langId", _conn, trans ) ) {
        foreach ( var c in LanguageIdMap.Values ) {
          cmd.Parameters.Clear();
          cmd.Parameters.AddWithValue( "@language", c.abbrev );
          cmd.Parameters.AddWithValue( "@langId", c.id );
          try {
            cmd.ExecuteNonQuery();
          } catch ( Exception ex ) {
            Log.Append( RTLog.ELevel.ERROR, "  Conversion error: {0}", ex.Message );
          }
        }
      }
      trans?.Commit();
    }
    /// <summary>
    /// Selects series whose every chapter is titled 'Oneshot', ignoring case: the total count must
    /// equal the count of matching titles. A series with 3 chapters of which 2 match gives 3 ≠ 2
    /// and is left out, and a series with no chapters never appears in the subquery.
    /// </summary>
    string allTitledOneshotQuery = "SELECT id, name, lastUpdate, favorite, forceName, author, artist, imageName, priority, h, fixedImage, format, lastCheck, nameWarn, oneshot " +
                          "FROM series WHERE series.id IN ( SELECT chapter.series FROM chapter GROUP BY chapter.series HAVING COUNT(*) = SUM(CASE WHEN chapter.title = 'Oneshot' COLLATE NOCASE THEN 1 ELSE 0 END) );";
    /// <summary>
    /// Selects series with a NULL oneshot whose chapters all share one distinct chapter value. Two
    /// rows both numbered "1" from different groups give COUNT(DISTINCT chapter) = 1 and match.
    /// COUNT(DISTINCT) ignores NULL values, but SaveChapter writes "" instead of NULL.
    /// </summary>
    string oneDistinctChapterQuery = "SELECT id, name, lastUpdate, favorite, forceName, author, artist, imageName, priority, h, fixedImage, format, lastCheck, nameWarn, oneshot " +
                          "FROM series WHERE oneshot IS null AND id IN ( SELECT series FROM chapter GROUP BY series HAVING COUNT(DISTINCT chapter) = 1 );";
    /// <summary>
    /// Does nothing on an empty series table. The first pass saves oneshot = true, which is not
    /// NULL, so series marked there drop out of the second query. Each pass commits its own
    /// transaction, and nothing here records that the check has already run.
    /// </summary>
    public void DoOneshotCheck() {
      long cnt = GetAllSeriesCount();
      if ( cnt == 0 )
        return;
      Log.Append( RTLog.ELevel.WARNING, $"- Doing Oneshot Conversion one time only, {cnt} series..." );
      var l = _GetAllSeriesCommon( allTitledOneshotQuery );
      if ( l.Count > 0 ) {
        Log.Append( RTLog.ELevel.NORMAL, $"    {l.Count} series with only Oneshot chapters. Marking them." );
        var trans = BeginTransaction();
        foreach ( var m in l ) {
          m.oneshot = true;
          SaveSeries( m, trans );
        }
        CommitTransaction(trans);
        Log.Append( RTLog.ELevel.NORMAL, "          done!" );
      }

      l = _GetAllSeriesCommon( oneDistinctChapterQuery );
      if ( l.Count > 0 ) {
        Log.Append( RTLog.ELevel.NORMAL, $"    {l.Count} series with only one distinct chapter. Marking them tentatively Oneshot." );
        var trans = BeginTransaction();
        foreach ( var m in l ) {
          m.oneshot = true;
          SaveSeries( m, trans );
        }
        CommitTransaction(trans);
        Log.Append( RTLog.ELevel.NORMAL, "          done!" );
      }

      Log.Append( RTLog.ELevel.NORMAL, "  Done marking Oneshots. May change as we get actual series info." );
    }

    /// <summary>
    /// Clears the cover blob of flagged series unless the matching keep flag is set, leaving
    /// imageName untouched. The counts are the rows each UPDATE affected. The file is vacuumed only
    /// when at least one cover was cleared, so the freed space is given back.
    /// </summary>
    public void FlushCovers( bool keepH, bool keepOneshot ) {
      int countH = 0;
      int countOne = 0;
      if ( !keepH ) {
        using var cmd = new SqliteCommand( "UPDATE series SET image = null WHERE h = true AND image IS NOT NULL", _conn );
        countH = cmd.ExecuteNonQuery();
      }
      if ( !keepOneshot ) {
        using var cmd = new SqliteCommand( "UPDATE series SET image = null WHERE oneshot = true AND image IS NOT NULL", _conn );
        countOne = cmd.ExecuteNonQuery();
      }
      if ( countH > 0 || countOne > 0 ) {
        Log.Append( RTLog.ELevel.WARNING, $"Erased {countH} H covers and {countOne} Oneshot covers - compacting database " );
        Vacuum();
      }
    }
    /// <summary>
    /// Copies the write-ahead log into the database and truncates the log file to zero length.
    /// </summary>
    public void Trim() {
      using var cmd = new SqliteCommand( "PRAGMA wal_checkpoint(TRUNCATE);", _conn );
      cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// A second call returns at once because _conn is already null. The caches are not cleared.
    /// </summary>
    public void Close() {
      if ( _conn == null )
        return;
      Trim();
      _conn.Close();
      _conn.Dispose();
      _conn = null;
    }

    /// <summary>
    /// Returns null when there is no connection. The static helpers below accept that null and then
    /// do nothing.
    /// </summary>
    public SqliteTransaction? BeginTransaction() { return _conn?.BeginTransaction(); }
    public static void CommitTransaction(SqliteTransaction? tx) { tx?.Commit(); }
    public static void RollbackTransaction(SqliteTransaction? tx) { tx?.Rollback(); }

    Dictionary<string, string> GetTableInfo( string tableName ) {
      Dictionary<string, string> res = new Dictionary<string, string>();
      try {
        using var cmd = new SqliteCommand( "PRAGMA table_info('" + tableName + "')", _conn );
        var reader = cmd.ExecuteReader();
        while( reader.Read() ) {
          res[reader.GetString(1)] = reader.GetString(2);
        }
      } catch {
      }
      return res;
    }

    /// <summary>
    /// Calls where key or value is null are ignored. The INSERT runs only when changes() shows the
    /// UPDATE matched no row, so a key is never stored twice.
    /// </summary>
    public void SaveSetting( string key, string value ) {
      if ( key == null || value == null )
        return;
      using var cmd = new SqliteCommand( "UPDATE settings SET value=@value WHERE key=@key; INSERT INTO settings ( key, value ) SELECT @key, @value WHERE ( SELECT changes() = 0 )", _conn );
      cmd.Parameters.AddWithValue("@key", key);
         cmd.Parameters.AddWithValue("@value", value);
      cmd.ExecuteNonQuery();
      _settings[key] = value;
    }

    /// <summary>
    /// A missing row or a NULL value gives defValue, and that default is then cached. Later calls
    /// for the same key return it whatever default they pass, until SaveSetting replaces it.
    /// </summary>
    public string GetSetting( string key, string defValue ) {
      string? value;
      if ( _settings.TryGetValue( key, out value ) )
        return value;

      using var cmd = new SqliteCommand( "SELECT value FROM settings WHERE key=@key", _conn );
      cmd.Parameters.AddWithValue("@key", key);
      value = defValue;
      var reader = cmd.ExecuteReader();
      if ( reader.HasRows ) {
        reader.Read();
        if ( !reader.IsDBNull(0) )
          value = reader.GetString(0);
      }
      _settings[key] = value!;
      return value!;
    }

    /// <summary>
    /// Same UPDATE-then-INSERT scheme as SaveSetting. The object itself becomes the cached entry
    /// for its id.
    /// </summary>
    public void SaveGroup( Group group ) {
      using var cmd = new SqliteCommand( "UPDATE tgroup SET name=@name, ignore=@ignore, fake=@fake, fakeCnt = @fakeCnt, deleted=@deleted WHERE id=@id; INSERT INTO tgroup ( id, name, ignore, fake, fakeCnt, deleted ) SELECT @id, @name, @ignore, @fake, @fakeCnt, @deleted WHERE ( SELECT changes() = 0 )", _conn );
      cmd.Parameters.AddWithValue("@id", group.id);
      cmd.Parameters.AddWithValue("@name", group.name);
      cmd.Parameters.AddWithValue("@ignore", group.ignore);
      cmd.Parameters.AddWithValue("@fake", group.fake);
      cmd.Parameters.AddWithValue("@fakeCnt", group.fakeCnt);
      cmd.Parameters.AddWithValue("@deleted", group.deleted);
      cmd.ExecuteNonQuery();
      if ( group.id != null )
        _groups[group.id] = group;
    }

    /// <summary>
    /// A row whose name or ignore column is NULL gives null and is not cached. Missing fake,
    /// fakeCnt and deleted values read as false, 0 and false.
    /// </summary>
    public Group? GetGroup( string id ) {
      Group? existing;
      if ( _groups.TryGetValue( id, out existing ) )
        return existing;

      using var cmd = new SqliteCommand( "SELECT name, ignore, fake, fakeCnt, deleted FROM tgroup WHERE id=@id", _conn );
      cmd.Parameters.AddWithValue("@id", id);
      var reader = cmd.ExecuteReader();
      if ( reader.HasRows ) {
        reader.Read();
        if ( reader.IsDBNull(0) || reader.IsDBNull(1) )
          return null;
        existing = new Group { id = id, name = reader.GetString(0), ignore = reader.GetBoolean(1), 
                               fake = !reader.IsDBNull(2) && reader.GetBoolean(2), 
                               fakeCnt = !reader.IsDBNull(3) ? reader.GetInt32(3) : 0,
                               deleted = !reader.IsDBNull(4) && reader.GetBoolean(4) 
                              };
        _groups[id] = existing;
        return existing;
      }
      return null;
    }

    public void DeleteGroup( string id ) {
      using var cmd = new SqliteCommand( "DELETE FROM tgroup WHERE id=@id", _conn );
      cmd.Parameters.AddWithValue( "@id", id );
      try {
        cmd.ExecuteNonQuery();
      } catch {
      }
    }

    /// <summary>
    /// The id can come back as an integer because SQLite types each value separately, so a long is
    /// turned into its decimal string. The empty placeholder id is skipped. Rows with a NULL ignore
    /// or name are collected and deleted once the loop ends, and cached objects are returned in
    /// place of row values.
    /// </summary>
    public List<Group> GetAllGroups() {
      var res = new List<Group>();
      using var cmd = new SqliteCommand( "SELECT id, ignore, fake, fakeCnt, deleted, name FROM tgroup", _conn );
      var reader = cmd.ExecuteReader();
      var deletes = new List<string>();
      while ( reader.Read() ) {
        object rawId = reader[0];
        string id = (rawId is long) ? ((long)rawId).ToString() : (string)reader[0];
        if ( id == "" )
          continue;
        var ignoreOrNull = reader[1];
        var nameOrNull = reader[5];
        if ( ignoreOrNull == System.DBNull.Value || nameOrNull == System.DBNull.Value )
          deletes.Add( id );
        else {
          Group? group;
          if ( !_groups.TryGetValue(id, out group) ) {
            group = new Group();
            group.id = id;
            group.ignore = reader.GetBoolean(1);
            group.fake = !reader.IsDBNull(2) && reader.GetBoolean(2);
            group.fakeCnt = !reader.IsDBNull(3) ? reader.GetInt32(3) : 0;
            group.deleted = !reader.IsDBNull(4) && reader.GetBoolean(4);
            group.name = reader.GetString(5);
            _groups[group.id] = group;
          }
          res.Add( group );
        }
      }
      foreach ( var del in deletes ) {
        DeleteGroup( del );
      }
      return res;
    }

    /// <summary>
    /// Same upsert scheme as SaveGroup, with the author itself cached under its id.
    /// </summary>
    public void SaveAuthor( Author author ) {
      using var cmd = new SqliteCommand( "UPDATE author SET name=@name, favorite=@favorite, ignore=@ignore, deleted=@deleted WHERE id=@id; INSERT INTO author ( id, name, favorite, ignore, deleted ) SELECT @id, @name, @favorite, @ignore, @deleted WHERE ( SELECT changes() = 0 )", _conn );
      cmd.Parameters.AddWithValue("@id", author.id);
      cmd.Parameters.AddWithValue("@name", author.name);
      cmd.Parameters.AddWithValue("@favorite", author.favorite);
      cmd.Parameters.AddWithValue("@ignore", author.ignore);
      cmd.Parameters.AddWithValue("@deleted", author.deleted);
      cmd.ExecuteNonQuery();
      if ( author.id != null )
        _authors[author.id] = author;
    }

    /// <summary>
    /// A row whose name or favorite is NULL gives null and is not cached.
    /// </summary>
    public Author? GetAuthor( string id ) {
      Author? existing;
      if ( _authors.TryGetValue( id, out existing ) )
        return existing;

      using var cmd = new SqliteCommand( "SELECT name, favorite, ignore, deleted FROM author WHERE id=@id", _conn );
      cmd.Parameters.AddWithValue("@id", id);
      var reader = cmd.ExecuteReader();
      if ( reader.HasRows ) {
        reader.Read();
        if ( reader[0] == System.DBNull.Value || reader[1] == System.DBNull.Value )
          return null;
        existing = new Author { id = id, name = reader.GetString(0), favorite = reader.GetBoolean(1), 
                                ignore = !reader.IsDBNull(2) && reader.GetBoolean(2),
                                deleted = !reader.IsDBNull(3) && reader.GetBoolean(3)
                              };
        _authors[id] = existing;
        return existing;
      }
      return null;
    }

    /// <summary>
    /// More ids than variousLimit gives "Various" without any lookup. With the default of 2, three
    /// ids give "Various", while two ids might give "Alice, &lt;unknown&gt;" when one has no stored
    /// name. An empty list gives "".
    /// </summary>
    public string AuthorsToNames( List<string> ids, int variousLimit = 2 ) {
      if (ids.Count>variousLimit) 
        return "Various";
      var names = new List<string>();
      foreach ( string id in ids ) {
        Author? a = GetAuthor(id);
        if ( a == null || a.name == null || a.name == "<unknown>" ) 
          names.Add("<unknown>");
        else
          names.Add(a.name);
      }
      return string.Join(", ", names);
    }

    /// <summary>
    /// Removes the cache entry before the delete, and database errors are ignored.
    /// </summary>
    public void DeleteAuthor( string id ) {
      _authors.Remove(id);
      using var cmd = new SqliteCommand( "DELETE FROM author WHERE id=@id", _conn );
      cmd.Parameters.AddWithValue( "@id", id );
      try {
        cmd.ExecuteNonQuery();
      } catch {
      }
    }

    /// <summary>
    /// Reuses cached authors by id, as GetAllGroups does, and builds and caches the rest from the
    /// row. Unlike GetAllGroups it skips and deletes nothing.
    /// </summary>
    public List<Author> GetAllAuthors() {
      var res = new List<Author>();
      using var cmd = new SqliteCommand( "SELECT id, name, favorite, ignore, deleted FROM author", _conn );
      var reader = cmd.ExecuteReader();
      while ( reader.Read() ) {
        object rawId = reader[0];
        string id = (rawId is long) ? ((long)rawId).ToString() : (string)reader[0];
        Author? author;
        if ( !_authors.TryGetValue(id, out author) ) {
          author = new Author();
          author.id = id;
          author.name = reader.GetString(1);
          author.favorite = reader.GetBoolean(2);
          author.ignore = !reader.IsDBNull(3) && reader.GetBoolean(3);
          author.deleted = !reader.IsDBNull(4) && reader.GetBoolean(4);
          _authors[author.id] = author;
        }
        res.Add( author );
      }
      return res;
    }
    
    /// <summary>
    /// tx lets DoOneshotCheck save many series in one transaction. Both dates are stored as UTC
    /// text, the id lists as comma-joined strings, and null optional strings as DBNull. The image
    /// column is not part of this statement, so saving never touches a stored cover.
    /// </summary>
    public void SaveSeries( Series series, SqliteTransaction? tx = null ) {
      using var cmd = new SqliteCommand( "UPDATE series SET name=@name, lastUpdate=@lastUpdate, favorite=@favorite, forceName=@forceName, author=@author, artist=@artist, imageName=@imageName, fixedImage=@fixedImage, priority=@priority, h=@h, format=@format, lastCheck=@lastCheck, nameWarn=@nameWarn, oneshot=@oneshot WHERE id=@id; INSERT INTO series ( id, name, lastUpdate, favorite, forceName, author, artist, imageName, fixedImage, priority, h, format, lastCheck, nameWarn, oneshot ) SELECT @id, @name, @lastUpdate, @favorite, @forceName, @author, @artist, @imageName, @fixedImage, @priority, @h, @format, @lastCheck, @nameWarn, @oneshot WHERE ( SELECT changes() = 0 )", _conn, tx );

      cmd.Parameters.AddWithValue("@id", series.id);
      cmd.Parameters.AddWithValue("@name", series.name);
      cmd.Parameters.AddWithValue("@lastUpdate", series.lastUpdate.ToUniversalTime().ToString(TimeFormat));
      cmd.Parameters.AddWithValue("@favorite", series.favorite);
      cmd.Parameters.AddWithValue("@forceName", series.forceName ?? (object)DBNull.Value);
      cmd.Parameters.AddWithValue("@author", string.Join( ",", series.authors ));
      cmd.Parameters.AddWithValue("@artist", string.Join( ",", series.artists ));
      cmd.Parameters.AddWithValue("@imageName", series.imageId ?? (object)DBNull.Value);
      cmd.Parameters.AddWithValue("@fixedImage", series.fixedImage);
      cmd.Parameters.AddWithValue("@priority", series.priority);
      cmd.Parameters.AddWithValue("@h", series.h);
      cmd.Parameters.AddWithValue("@format", series.saveName ?? (object)DBNull.Value);
      cmd.Parameters.AddWithValue("@lastCheck", series.lastCheck.ToUniversalTime().ToString(TimeFormat));
      cmd.Parameters.AddWithValue("@nameWarn", series.nameWarn );
      cmd.Parameters.AddWithValue("@oneshot", series.oneshot);
      cmd.ExecuteNonQuery();
      if ( series.id != null )
        _series[series.id] = series;
    }

    /// <summary>
    /// A null image sets the column to NULL. Nothing is cached, and a missing id updates no row.
    /// </summary>
    public void SaveSeriesImage( string id, byte[]? image )
    {
      using var cmd = new SqliteCommand( "UPDATE series SET image=@image WHERE id=@id", _conn );
      cmd.Parameters.AddWithValue( "@id", id );
      cmd.Parameters.AddWithValue( "@image", (object?)image ?? DBNull.Value );
      cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Column positions must match seriesSelect. A NULL name reads as "???", a NULL favorite as
    /// true, and NULL dates as Global.NoTime. The id lists are split on Global.commaChar with empty
    /// parts dropped, so an empty column gives an empty list.
    /// </summary>
    static Series _seriesReadCommon( SqliteDataReader reader ) {
      var res = new Series();
      res.id = reader.GetString(0);
      res.name = reader.IsDBNull(1) ? "???" : reader.GetString(1);
      res.lastUpdate = reader.IsDBNull(2) ? Global.NoTime : DateTimeParse( reader.GetString(2) );
      res.favorite = reader.IsDBNull(3) ? true : reader.GetBoolean(3);
      res.forceName = reader.IsDBNull(4) ? null : reader.GetString(4);
      res.authors = reader.IsDBNull(5) ? new List<string>() : reader.GetString(5).Split(Global.commaChar, StringSplitOptions.RemoveEmptyEntries).ToList();
      res.artists = reader.IsDBNull(6) ? new List<string>() : reader.GetString(6).Split(Global.commaChar, StringSplitOptions.RemoveEmptyEntries).ToList();
      res.imageId = reader.IsDBNull(7) ? null : reader.GetString(7);
      res.priority = reader.IsDBNull(8) ? 0 : reader.GetInt32(8);
      res.h = reader.IsDBNull(9) ? false : reader.GetBoolean(9);
      res.fixedImage = reader.IsDBNull(10) ? false : reader.GetBoolean(10);
      res.saveName = reader.IsDBNull(11) ? null : reader.GetString(11);
      res.lastCheck = reader.IsDBNull(12) ? Global.NoTime : DateTimeParse( reader.GetString(12) );
      res.nameWarn = reader.IsDBNull(13) ? false : reader.GetBoolean(13);
      res.oneshot = reader.IsDBNull(14) ? false : reader.GetBoolean(14);
      // Any earlier lastUpdate, including a failed parse, is raised to Global.NoTime.
      if ( res.lastUpdate < Global.NoTime )
        res.lastUpdate = Global.NoTime;       // Just for drawing sanity
      return res;
    }

    /// <summary>
    /// A null id gives null before the cache is used as a key. A found row is cached by id.
    /// </summary>
    public Series? GetSeries( string id ) {
      if ( id == null )
        return null;
      Series? existing;
      if ( _series.TryGetValue( id, out existing ) )
        return existing;

      using var cmd = new SqliteCommand( "SELECT id, name, lastUpdate, favorite, forceName, author, artist, imageName, priority, h, fixedImage, format, lastCheck, nameWarn, oneshot FROM series WHERE id=@id", _conn );
      cmd.Parameters.AddWithValue("@id", id);
      var reader = cmd.ExecuteReader();
      if ( reader.HasRows ) {
        reader.Read();
        existing = _seriesReadCommon(reader);
        _series[id] = existing;
        return existing;
      }
      return null;
    }

    /// <summary>
    /// Matches the name ignoring case and uses only the first row. It always queries, and the new
    /// object replaces any cached one for that id, so references taken earlier are no longer the
    /// cached instance.
    /// </summary>
    public Series? GetSeriesByName( string name ) {
      using var cmd = new SqliteCommand( "SELECT id, name, lastUpdate, favorite, forceName, author, artist, imageName, priority, h, fixedImage, format, lastCheck, nameWarn, oneshot FROM series WHERE name=@name COLLATE NOCASE", _conn );
      cmd.Parameters.AddWithValue("@name", name);
      var reader = cmd.ExecuteReader();
      if ( reader.HasRows ) {
        reader.Read();
        var res = _seriesReadCommon(reader);
        if ( res.id != null )
          _series[res.id] = res;
        return res;
      }
      return null;
    }

    /// <summary>
    /// Returns null for an empty id, a NULL column or a zero-length blob, and an empty array when
    /// no series has that id, so callers can tell a missing series from a missing cover.
    /// </summary>
    public byte[]? GetSeriesImage( string id ) {
      if ( string.IsNullOrEmpty(id) ) {
        return null;
      }
      using var cmd = new SqliteCommand( "SELECT image FROM series WHERE id=@id", _conn );
      cmd.Parameters.AddWithValue("@id", id);
      using var reader = cmd.ExecuteReader();
      if ( !reader.Read() ) {
        return Array.Empty<byte>();
      }
      if ( reader.IsDBNull(0) ) {
        return null;
      }
      byte[] buf = (byte[])reader.GetValue(0);
      return buf.Length == 0 ? null : buf;
    }

    /// <summary>
    /// COUNT(*) always returns one row as a 64-bit integer; the zero fallback covers a reader with
    /// no row. The two counts below work the same way.
    /// </summary>
    public long GetAllSeriesCount() {
      using var cmd = new SqliteCommand( "SELECT COUNT(*) FROM series", _conn );
      using var reader = cmd.ExecuteReader();
      if ( reader.Read() ) {
        return (long)reader[0];
      }
      return 0;
    }

    public long GetAllGroupsCount() {
      using var cmd = new SqliteCommand( "SELECT COUNT(*) FROM tgroup", _conn );
      using var reader = cmd.ExecuteReader();
      if ( reader.Read() ) {
        return (long)reader[0];
      }
      return 0;
    }

    public long GetAllAuthorsCount() {
      using var cmd = new SqliteCommand( "SELECT COUNT(*) FROM author", _conn );
      using var reader = cmd.ExecuteReader();
      if ( reader.Read()) {
        return (long)reader[0];
      }
      return 0;
    }
    /// <summary>
    /// Column order here is the order _seriesReadCommon reads by position. The trailing space
    /// allows a WHERE clause to be appended.
    /// </summary>
    const string seriesSelect = "SELECT id, name, lastUpdate, favorite, forceName, author, artist, imageName, priority, h, fixedImage, format, lastCheck, nameWarn, oneshot FROM series ";
    const string ssNoAuthorNoArtist = "WHERE author IS null OR artist IS null ";
    /// <summary>
    /// The query must return columns in seriesSelect order. A series already cached is returned as
    /// is rather than rebuilt from the row.
    /// </summary>
    List<Series> _GetAllSeriesCommon( string query ) {
      var res = new List<Series>();
      using var cmd = new SqliteCommand( query, _conn );
      using var reader = cmd.ExecuteReader();
      while ( reader.Read() ) {
        string id = reader.GetString(0);
        Series? cached;
        if ( !_series.TryGetValue( id, out cached ) ) {
          cached = _seriesReadCommon(reader);
          if ( cached.id != null )
            _series[cached.id] = cached;
        }
        res.Add( cached );
      }

      return res;
    }

    public List<Series> GetAllSeries() {
      return _GetAllSeriesCommon( seriesSelect );
    }

    public List<Series> GetAllSeriesWithNoAuthorOrArtist() {
      return _GetAllSeriesCommon( seriesSelect + ssNoAuthorNoArtist );
    }

    /// <summary>
    /// Returns the ids of the chapters it deleted, followed by the series id, and removes them all
    /// from the fetch queue. Chapters are deleted one at a time through DeleteChapter, which also
    /// drops them from the cache.
    /// </summary>
    public List<string> DeleteSeries( string seriesId )
    {
      _series.Remove(seriesId);

      var res = new List<string>();
      foreach ( Chapter c in GetAllChaptersForSeries(seriesId) ) {
        if ( c.id != null ) {
          res.Add( c.id );
          DeleteChapter( c.id );
        }
      }
      using var cmd = new SqliteCommand("DELETE FROM series WHERE id=@id",_conn);
      cmd.Parameters.AddWithValue("@id",seriesId);
      cmd.ExecuteNonQuery();

      res.Add( seriesId );

      RemoveFetchItems( res );
      return res;
    }

    /// <summary>
    /// Matches only an empty series value, not NULL.
    /// </summary>
    public void DeleteChaptersWithNoSeries() {
      using var cmd = new SqliteCommand("DELETE FROM chapter WHERE series=''",_conn);
      cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Null title, volume, chapter, group and language are stored as "", but series is passed
    /// through as it is. The chapter is cached under its id.
    /// </summary>
    public void SaveChapter( Chapter chapter )
    {
      using var cmd = new SqliteCommand( "UPDATE chapter SET series=@series, title=@title, volume=@volume, chapter=@chapter, tgroup=@group, language=@language, got=@got, time=@time WHERE id=@id; INSERT INTO chapter ( id, series, title, volume, chapter, tgroup, language, got, time ) SELECT @id, @series, @title, @volume, @chapter, @group, @language, @got, @time WHERE ( SELECT changes() = 0 )", _conn );
      cmd.Parameters.AddWithValue("@id", chapter.id);
      cmd.Parameters.AddWithValue("@series", chapter.series);
      cmd.Parameters.AddWithValue("@title", chapter.title??"");
      cmd.Parameters.AddWithValue("@volume", chapter.volume??"");
      cmd.Parameters.AddWithValue("@chapter", chapter.chapter??"");
      cmd.Parameters.AddWithValue("@group", chapter.group??"");
      cmd.Parameters.AddWithValue("@language", chapter.language??"");
      cmd.Parameters.AddWithValue("@got", chapter.got);
      cmd.Parameters.AddWithValue("@time", chapter.time.ToUniversalTime().ToString(TimeFormat));
      cmd.ExecuteNonQuery();
      _chapters[chapter.id] = chapter;
    }

    /// <summary>
    /// series and tgroup are read without NULL checks, while the other text columns default to "".
    /// </summary>
    public Chapter? GetChapter( string id )
    {
      Chapter? existing;
      if ( _chapters.TryGetValue( id, out existing ) )
        return existing;

      using var cmd = new SqliteCommand( "SELECT series, title, volume, chapter, tgroup, language, got, time FROM chapter WHERE id=@id", _conn );
      cmd.Parameters.AddWithValue("@id", id);
      var reader = cmd.ExecuteReader();
      if ( reader.HasRows ) {
        reader.Read();
        existing = new Chapter { id = id, series = reader.GetString(0), title = reader.IsDBNull(1) ? "" : reader.GetString(1), volume = reader.IsDBNull(2) ? "" : reader.GetString(2), chapter = reader.IsDBNull(3) ? "" : reader.GetString(3),
                                 group = reader.GetString(4), language = reader.IsDBNull(5) ? "" : reader.GetString(5), got = reader.IsDBNull(6) ? false : reader.GetBoolean(6),
                                 time = reader.IsDBNull(7) ? Global.NoTime : DateTimeParse( reader.GetString(7) )
                               };
        _chapters[id] = existing;
        return existing;
      }
      return null;
    }

    /// <summary>
    /// Chapters already cached are returned unchanged. New ones take series from the argument
    /// instead of the row.
    /// </summary>
    public List<Chapter> GetAllChaptersForSeries( string seriesId )
    {
      var res = new List<Chapter>();
      using var cmd = new SqliteCommand( "SELECT id, title, volume, chapter, tgroup, language, got, time FROM chapter WHERE series=@series", _conn );
      cmd.Parameters.AddWithValue("@series",seriesId);
      var reader = cmd.ExecuteReader();
      while ( reader.Read() ) {
        string id = reader.GetString(0);
        Chapter? chap;
        if ( !_chapters.TryGetValue(id,out chap ) ) {
          chap = new Chapter { id = id, title = reader.IsDBNull(1) ? "" : reader.GetString(1), volume = reader.IsDBNull(2) ? "" : reader.GetString(2), series = seriesId, chapter = reader.IsDBNull(3) ? "" : reader.GetString(3),
                               group = reader.IsDBNull(4) ? "" : reader.GetString(4), language = reader.IsDBNull(5) ? "" : reader.GetString(5), got = reader.IsDBNull(6) ? false : reader.GetBoolean(6),
                               time = reader.IsDBNull(7) ? Global.NoTime : DateTimeParse( reader.GetString(7) )
                             };
          _chapters[chap.id] = chap;
        }
        res.Add( chap );
      }
      return res;
    }

    public void DeleteChapter( string chapterId ) {
      _chapters.Remove(chapterId);
      using var cmd = new SqliteCommand("DELETE FROM chapter WHERE id=@id", _conn);
      cmd.Parameters.AddWithValue("@id", chapterId);
      cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// A theme is a set of rows that share a theme name, so the names come from DISTINCT.
    /// </summary>
    public List<string> GetAllThemeNames() {
      var res = new List<string>();
      using var cmd = new SqliteCommand("SELECT DISTINCT theme FROM theme",_conn);
      var reader = cmd.ExecuteReader();
      while ( reader.Read() ) {
        res.Add( reader.GetString(0) );
      }
      return res;
    }

    public List<ThemeItem> GetThemeItems( string name ) {
      var items = new List<ThemeItem>();
      using var cmd = new SqliteCommand("SELECT item, which, colType, color FROM theme WHERE theme=@name", _conn );
      cmd.Parameters.AddWithValue("@name", name);
      var reader = cmd.ExecuteReader();
      while ( reader.Read() ) {
        items.Add( new ThemeItem{ item = reader.GetString(0), fgbg = reader.GetString(1), colType = reader.GetString(2), color = reader.GetString(3) } );
      }
      return items;
    }

    /// <summary>
    /// Only appends rows. Saving under a name that already exists adds a second set of items unless
    /// DeleteTheme runs first. Disposing the transaction without a commit, as happens when an
    /// insert throws, leaves none of the rows written.
    /// </summary>
    public void SaveThemeItems( string name, List<ThemeItem> items ) {
      using var trans = BeginTransaction();
      using var cmd = new SqliteCommand("INSERT INTO theme ( theme, item, which, colType, color ) VALUES ( @theme, @item, @which, @colType, @color )", _conn, trans );
      foreach ( ThemeItem i in items ) {
        cmd.Parameters.Clear();
        cmd.Parameters.AddWithValue("@theme",name);
        cmd.Parameters.AddWithValue("@item",i.item);
        cmd.Parameters.AddWithValue("@which",i.fgbg);
        cmd.Parameters.AddWithValue("@colType",i.colType);
        cmd.Parameters.AddWithValue("@color",i.color);
        cmd.ExecuteNonQuery();
      }
      trans?.Commit();
    }

    /// <summary>
    /// Renaming onto an existing name merges both themes' rows under newName.
    /// </summary>
    public void RenameTheme( string oldName, string newName ) {
      using var cmd = new SqliteCommand("UPDATE theme SET theme=@newName WHERE theme=@oldName",_conn);
      cmd.Parameters.AddWithValue("@oldName",oldName);
      cmd.Parameters.AddWithValue("@newName",newName);
      cmd.ExecuteNonQuery();
    }

    public void DeleteTheme( string name ) {
      try {
        using var cmd = new SqliteCommand( "DELETE FROM theme WHERE theme=@name", _conn );
        cmd.Parameters.AddWithValue("@name",name);
        cmd.ExecuteNonQuery();
      } catch ( Exception ) {
      }
    }

    /// <summary>
    /// The fetch id is a primary key and OR IGNORE skips duplicates, so an id already queued keeps
    /// its first type even when added again with another one.
    /// </summary>
    public void AddFetchItem (string id, eFetchType type ) {
      using var cmd = new SqliteCommand("INSERT OR IGNORE INTO fetch ( id, type ) VALUES ( @id, @type )",_conn);
      cmd.Parameters.AddWithValue("@id",id);
      cmd.Parameters.AddWithValue("@type",(int)type);
      cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Turns the stored integer back into eFetchType by a plain cast.
    /// </summary>
    public List<(string id, eFetchType type)> GetAllFetchItems() {
      var res = new List<(string id,eFetchType type)>();
      using var cmd = new SqliteCommand("SELECT id, type FROM fetch", _conn );
      var reader = cmd.ExecuteReader();
      while ( reader.Read() ) {
        res.Add((reader.GetString(0),(eFetchType)reader.GetInt32(1)));
      }
      return res;
    }

    public List<string> GetFetchItems(eFetchType type) {
      var res = new List<string>();
      using var cmd = new SqliteCommand("SELECT id FROM fetch WHERE type=@type", _conn );
      cmd.Parameters.AddWithValue("@type",(int)type);
      var reader = cmd.ExecuteReader();
      while ( reader.Read() ) {
        res.Add(reader.GetString(0));
      }
      return res;
    }

    public void RemoveFetchItems( List<string> ids ) {
      using var cmd = new SqliteCommand("", _conn );
      var names = new List<string>();
      for ( int i = 0; i < ids.Count; i++ ) {
        names.Add( "@id" + i );
        cmd.Parameters.AddWithValue( "@id" + i, ids[i] ?? "" );
      }
      if ( names.Count == 0 ) {
        names.Add( "@id0" );
        cmd.Parameters.AddWithValue( "@id0", "" );
      }
      string items = "(" + string.Join( ",", names ) + ")";
      cmd.CommandText = "DELETE FROM fetch WHERE id IN " + items;
      cmd.ExecuteNonQuery();
    }

    public void RemoveAllFetchItems() {
      using var cmd = new SqliteCommand("DELETE FROM fetch", _conn );
      cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Runs through DebugCmd, so any failure is swallowed.
    /// </summary>
    public void Vacuum() {
      DebugCmd("vacuum");
    }

    /// <summary>
    /// Runs the given SQL and ignores any exception. Init uses it for migrations, where an ALTER
    /// may fail.
    /// </summary>
    public void DebugCmd( string sql ) {
      using var cmd = new SqliteCommand(sql,_conn);
      try {
        cmd.ExecuteNonQuery();
      } catch ( Exception ) {
      }
    }

    public const string CreateSettingsTableCmd = "CREATE TABLE settings (" +
                                                 "   key         VARCHAR UNIQUE PRIMARY KEY," +
                                                 "   value       VARCHAR);";

    public const string CreateGroupTableCmd    = "CREATE TABLE tgroup (" +
                                                 "   id       VARCHAR UNIQUE PRIMARY KEY," +
                                                 "   name     VARCHAR," +
                                                 "   ignore   BOOL," +
                                                 "   fake     BOOL," +
                                                 "   deleted  BOOL," +
                                                 "   fakeCnt  INTEGER);";

    /// <summary>
    /// The image column holds the cover bytes, and imageName holds the value kept in
    /// Series.imageId.
    /// </summary>
    public const string CreateSeriesTableCmd   = "CREATE TABLE series (" +
                                                 "   id         VARCHAR UNIQUE PRIMARY KEY," +
                                                 "   name       VARCHAR," +
                                                 "   lastUpdate VARCHAR," +
                                                 "   favorite   BOOL," +
                                                 "   forceName  VARCHAR," +
                                                 "   author     VARCHAR," +
                                                 "   artist     VARCHAR," +
                                                 "   image      BLOB," +
                                                 "   imageName  VARCHAR," +
                                                 "   fixedImage BOOL," +
                                                 "   priority   INTEGER," +
                                                 "   h          BOOL," +
                                                 "   format     VARCHAR," +
                                                 "   lastCheck  VARCHAR," +
                                                 "   nameWarn   BOOL," +
                                                 "   oneshot    BOOL" +
                                                 ");";

    public const string CreateChapterTableCmd  = "CREATE TABLE chapter (" +
                                                 "   series   VARCHAR REFERENCES series(id)," +
                                                 "   id       VARCHAR UNIQUE PRIMARY KEY," +
                                                 "   title    VARCHAR," +
                                                 "   volume   VARCHAR," +
                                                 "   chapter  VARCHAR," +
                                                 "   tgroup   VARCHAR REFERENCES tgroup(id)," +
                                                 "   language VARCHAR," +
                                                 "   time     VARCHAR," +
                                                 "   got      BOOLEAN);";

    public const string CreateThemeTableCmd    = "CREATE TABLE theme (" +
                                                 "  theme     VARCHAR," +
                                                 "  item      VARCHAR," +
                                                 "  which     VARCHAR," +
                                                 "  colType   VARCHAR," +
                                                 "  color     VARCHAR);";

    /// <summary>
    /// The id primary key allows one queue entry per id across all fetch types.
    /// </summary>
    public const string CreateFetchTableCmd    = "CREATE TABLE fetch (" +
                                                 "  id        VARCHAR UNIQUE PRIMARY KEY," +
                                                 "  type      INTEGER);";

    /// <summary>
    /// Created here and, for older files, by Init; no method in this class reads or writes it.
    /// </summary>
    public const string CreateBadServersTableCmd
                                               = "CREATE TABLE badservers (" +
                                                 "   enabled    BOOLEAN," +
                                                 "  url        VARCHAR UNIQUE," +
                                                 "  expires    VARCHAR);";

    /// <summary>
    /// ignore and deleted are later columns that Init adds to older files; favorite has been
    /// present since the table was created.
    /// </summary>
    public const string CreateAuthorTableCmd   = "CREATE TABLE author (" +
                                                 "  id        VARCHAR UNIQUE PRIMARY KEY," +
                                                 "  name      VARCHAR," +
                                                 "  favorite  BOOLEAN," +
                                                 "  ignore    BOOLEAN," +
                                                 "  deleted   BOOLEAN);";
  }
}
