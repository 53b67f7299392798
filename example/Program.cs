// Plays the caller of the database layer, as MediaPortal's screens do: builds the five databases in the folder
// it is given, starts the queue thread, stores a few items and prints what it reads back from each database.
using System;
using System.IO;
using System.Linq;
using System.Threading;

using MediaPortal.Database;
using MediaPortal.Fanart.Database;
using MediaPortal.Folder.Database;
using MediaPortal.Music.Database;
using MediaPortal.Picture.Database;
using MediaPortal.Video.Database;

namespace Example
{
  public static class Program
  {
    public static int Main(string[] args)
    {
      // Exactly one argument, the database folder, is accepted; any other count prints the usage
      // line and exits with code 1 before any database is touched.
      if (args.Length != 1)
      {
        Console.Error.WriteLine("usage: Example <database folder>");
        return 1;
      }
      // This is set before any database is built, because Config.GetFile reads this variable on
      // each call and places files in it. The full path keeps that folder fixed even if the
      // working directory changes later.
      Environment.SetEnvironmentVariable("MEDIAPORTAL_DATABASE_DIR", Path.GetFullPath(args[0]));

      FanartDatabase.BuildDatabase();
      FolderDatabase.BuildDatabase();
      MusicDatabase.BuildDatabase();
      PictureDatabase.BuildDatabase();
      VideoDatabase.BuildDatabase();
      // The same two calls are made again once the queue has drained, before anything is read
      // back.
      FanartDatabase.InitializeData(true);
      FolderDatabase.InitializeData(true);

      // The thread is a background thread, so it does not keep the process alive after Main
      // returns.
      DataManager._getDatabaseQueueThread = new Thread(DataManager.GetDatabaseQueueThread) { IsBackground = true };
      DataManager._getDatabaseQueueThread.Start();

      provider tmdb = FanartDatabase.ProcessProviders("TheMovieDB");
      category backdrop = FanartDatabase.ProcessCategories("Movie", "Backdrop");
      // The media row links the provider and category looked up just above by their ids. Its idKey
      // of 42 is the key passed to GetMedia further down.
      media film = FanartDatabase.SetMedia(new media { idProvider = tmdb.idProvider, idCategory = backdrop.idCategory, idKey = 42, isEnabled = true });
      FanartDatabase.SetImage(new image { idMedia = film.idMedia, strFilename = "/fanart/42-backdrop.jpg", strSourcePath = "http://image.tmdb.org/42.jpg" });
      FolderDatabase.AddFolderSetting(@"C:\Films", "view", typeof(string), "icons");
      // Each queued item names its target database, entity and transaction as ints cast from
      // enums, with null as the first argument.
      DataManager.EnQueueData(new TypeQueue(null, (int)ClientDatabase.MusicDatabase, (int)Entity.Album, (int)Transaction.Add,
                                            new album { idAlbum = 1, strAlbum = "Blue", strPath = "/music/Joni Mitchell/Blue" }));
      DataManager.EnQueueData(new TypeQueue(null, (int)ClientDatabase.PictureDatabase, (int)Entity.Camera, (int)Transaction.Add,
                                            new camera { idCamera = 1, strCamera = "Canon EOS 5D" }));
      DataManager.EnQueueData(new TypeQueue(null, (int)ClientDatabase.VideoDatabase, (int)Entity.Actor, (int)Transaction.Add,
                                            new actor { idActor = 1, strActor = "Gena Rowlands" }));

      // the queue thread writes in order: once the last item is in its file, so are the others
      while (DataManager.HasDataInQueue() || !HasActor("Gena Rowlands"))
      {
        // This polls every 50 ms until the queue is empty and the last queued actor can be read
        // back. If that actor never appears, the loop does not end.
        Thread.Sleep(50);
      }
      FanartDatabase.InitializeData(true);
      FolderDatabase.InitializeData(true);

      foreach (TypeMediaImage image in FanartDatabase.GetMedia("Backdrop", 42, null))
      {
        Console.WriteLine("Fanart:  {0} {1} {2} -> {3}", image.Provider, image.Category, image.KeyId, image.Filename);
      }
      object view;
      // The setting was stored on C:\Films only, so a value for this child folder has to come from
      // its parent.
      FolderDatabase.GetFolderSetting(@"C:\Films\Drama", "view", typeof(string), out view);
      Console.WriteLine("Folder:  view of C:\\Films\\Drama (from its parent) = {0}", view);
      // Each Connect call returns a disposable database, and using disposes it right after its
      // single query.
      using (MusicDatabase music = DataManager.ConnectMusic())
      {
        Console.WriteLine("Music:   albums = {0}", string.Join(", ", music.albums.Select(a => a.strAlbum).ToList()));
      }
      using (PictureDatabase picture = DataManager.ConnectPicture())
      {
        Console.WriteLine("Picture: cameras = {0}", string.Join(", ", picture.cameras.Select(c => c.strCamera).ToList()));
      }
      using (VideoDatabase video = DataManager.ConnectVideo())
      {
        Console.WriteLine("Video:   actors = {0}", string.Join(", ", video.actors.Select(a => a.strActor).ToList()));
      }
      return 0;
    }

    /// <summary>
    /// A fresh video database is opened and disposed on every call, so each poll in Main does this.
    /// </summary>
    private static bool HasActor(string pActor)
    {
      using (VideoDatabase video = DataManager.ConnectVideo())
      {
        return video.actors.Any(a => a.strActor == pActor);
      }
    }
  }
}
