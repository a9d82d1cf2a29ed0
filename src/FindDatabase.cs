using System;

using ZetaLongPaths;

namespace PoliteMangadexDL {
  /// <summary>
  /// Picks the database file in a fixed order: configured path if it exists, then the first *.db
  /// beside the executable, then Documents\PoliteMangadexDL\PMDL.db.
  /// </summary>
  public static class FindDatabase {
    public static string Location() {
      if (!string.IsNullOrWhiteSpace(MetaSettings.dbFile) && System.IO.File.Exists(MetaSettings.dbFile))
        return MetaSettings.dbFile;

      ZlpDirectoryInfo currentPath = new ZlpDirectoryInfo(System.AppDomain.CurrentDomain.BaseDirectory);
      foreach (var file in currentPath.GetFiles("*.db", System.IO.SearchOption.TopDirectoryOnly))
        return file.FullName; //Take the first .db file

      //Otherwise default
      ZlpFileInfo dbDefault = new ZlpFileInfo(
        System.IO.Path.Combine(
          System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments),
          "PoliteMangadexDL",
          Global.defaultDbFile));
      // The default whether or not it exists yet: opening it creates it.
      return dbDefault.FullName;
    }
  }
}
