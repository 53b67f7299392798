/*
 * Exercises FanartDatabase's setters, lookups and deletes against a seeded fanart file. A setter
 * puts its item in the in-memory lists at once and queues the write, so a test either queries the
 * cache straight away or drains the queue and calls InitializeData(true) to reload the lists from
 * the file, proving the write landed. Seed builds the file, loads the caches and stores two
 * providers, four categories, two ratios, two dimensions, two media with three images, and two
 * record labels. Four of those results are kept in fields whose ids later tests reuse.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MediaPortal.Database;
using MediaPortal.Fanart.Database;
using Xunit;

namespace Databases.Tests
{
  public class FanartTests : TestDatabase
  {
    /// <summary>
    /// Results returned by the setters in Seed, kept so tests can refer to the ids the database
    /// assigned.
    /// </summary>
    private media movieMedia;
    private media albumMedia;
    private ratio wide;
    private dimension fullHd;

    /// <summary>
    /// Two providers, a category with a subcategory, media with images, ratios and dimensions, record labels with dates.
    /// </summary>
    private void Seed()
    {
      FanartDatabase.BuildDatabase();
      FanartDatabase.InitializeData(true);
      // ProcessProviders returns the provider stored for a name. Later lookups find it again
      // ignoring case.
      provider tmdb = FanartDatabase.ProcessProviders("TheMovieDB");
      provider fanartTv = FanartDatabase.ProcessProviders("Fanart.tv");
      // ProcessCategories(parent, sub) returns the subcategory under its parent, so Movie,
      // Backdrop, Music and Cover make four category rows in all.
      category backdrop = FanartDatabase.ProcessCategories("Movie", "Backdrop");
      category cover = FanartDatabase.ProcessCategories("Music", "Cover");
      wide = FanartDatabase.SetRatio(new ratio { iRatio = 1.78 });
      ratio square = FanartDatabase.SetRatio(new ratio { iRatio = 1.0 });
      // One 1920x1080 and one 500x500 dimension; the size arguments of the GetMedia and
      // GetMediaCount lookups are tested against these.
      fullHd = FanartDatabase.SetDimension(new dimension { iHeight = 1080, iWidth = 1920 });
      dimension small = FanartDatabase.SetDimension(new dimension { iHeight = 500, iWidth = 500 });
      // Movie media: key 42 and protected. Album media: key 7, an strKey, not protected.
      // IsMediaProtected later tells the two apart through their image filenames.
      movieMedia = FanartDatabase.SetMedia(new media { idProvider = tmdb.idProvider, idCategory = backdrop.idCategory, idKey = 42, isEnabled = true, isProtected = true, strTimestamp = "2026-01-01" });
      albumMedia = FanartDatabase.SetMedia(new media { idProvider = fanartTv.idProvider, idCategory = cover.idCategory, idKey = 7, strKey = "mbid-blue", isEnabled = true, strTimestamp = "2026-06-01" });
      FanartDatabase.SetImage(new image { idMedia = movieMedia.idMedia, strFilename = "/fanart/42-1.jpg", strSourcePath = "http://tmdb/42-1.jpg", idRatio = wide.idRatio, idDimension = fullHd.idDimension });
      // This second movie image has a ratio but no dimension, which makes it the one
      // GetMediaNoAttributes returns.
      FanartDatabase.SetImage(new image { idMedia = movieMedia.idMedia, strFilename = "/fanart/42-2.jpg", strSourcePath = "http://tmdb/42-2.jpg", idRatio = wide.idRatio });
      FanartDatabase.SetImage(new image { idMedia = albumMedia.idMedia, strFilename = "/fanart/blue.jpg", strSourcePath = "http://fanart.tv/blue.jpg", idRatio = square.idRatio, idDimension = small.idDimension });
      recordlabel asylum = FanartDatabase.SetRecordLabel(new recordlabel { MBId = "mb-asylum", strName = "Asylum", strTimestamp = "2026-01-01" });
      FanartDatabase.SetRecordLabel(new recordlabel { MBId = "mb-reprise", strName = "Reprise", strTimestamp = "2026-11-30" });
      // Both album links belong to the first label, so the second label has none.
      FanartDatabase.SetRecordLabelAlbum(new recordlabelalbum { idRecordLabel = asylum.idRecordLabel, albumMBId = "mbid-blue" });
      FanartDatabase.SetRecordLabelAlbum(new recordlabelalbum { idRecordLabel = asylum.idRecordLabel, albumMBId = "mbid-hejira" });
    }

    [Fact]
    public void BuildStoresTheVersionAndLoadsTheCachesFromTheFile()
    {
      // BuildDatabase returns true, and the name it reports is the StorageHelper disk path.
      Assert.True(FanartDatabase.BuildDatabase());
      Assert.Equal(FanartDatabase.GetDatabaseName(), StorageHelper.FanartDatabaseDisk);
      FanartDatabase.InitializeData(true);
      // A freshly built file has no params, so the cache loads empty.
      Assert.Empty(FanartDatabase.paramList);

      // Version is stored as "major.minor". The second call overwrites the first, so only 4.3 is
      // read back. SetVersionDateDBMain stores today's date as yyyy-MM-dd under DBUpgrade.
      FanartDatabase.SetVersionDBMain(4, 2);
      FanartDatabase.SetVersionDateDBMain();
      FanartDatabase.SetVersionDBMain(4, 3);
      Drain();
      FanartDatabase.InitializeData(true);

      Assert.Equal("4.3", FanartDatabase.GetParam("Version").strValue);
      Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), FanartDatabase.GetParam("DBUpgrade").strValue);
    }

    [Fact]
    public void StoredItemsReachTheCacheAtOnceAndTheFileThroughTheQueue()
    {
      Seed();
      // The blacklist is matched without case: the upper-case URL is found in the cache even
      // before Drain.
      FanartDatabase.SetBlacklist(new blacklist { strOnlineName = "http://bad/1.jpg", strFilename = "/fanart/bad.jpg" });
      // Both names already exist, so these add no rows: providers stay at two and categories at
      // four.
      FanartDatabase.SetCategory(new category { strCategory = "Music" });
      FanartDatabase.SetProvider(new provider { strProvider = "TheMovieDB" });
      FanartDatabase.SetParam(new param { strParam = "Scraper", strValue = "on" });
      FanartDatabase.SetMovieCollectionFanart(new moviecollectionfanart { strName = "Alien", strTimestamp = "2026-01-01" });
      // A filename that is already stored updates that image, so the image count stays at three
      // and its dimension becomes 1920x1080.
      FanartDatabase.SetImage(new image { idMedia = movieMedia.idMedia, strFilename = "/fanart/42-2.jpg", strSourcePath = "http://tmdb/42-2.jpg", idRatio = wide.idRatio, idDimension = fullHd.idDimension });
      // Same provider, category and key as movieMedia but with an strKey, so a new media row with
      // its own id is added, making three.
      media keyed = FanartDatabase.SetMedia(new media { idProvider = movieMedia.idProvider, idCategory = movieMedia.idCategory, idKey = 42, strKey = "tt0042" });
      Assert.True(FanartDatabase.HasBlacklist("HTTP://BAD/1.JPG"));
      Drain();

      // Reloading from the file proves every queued write above reached it.
      FanartDatabase.InitializeData(true);
      Assert.Equal(new[] { "Fanart.tv", "TheMovieDB" }, FanartDatabase.providerList.Select(p => p.strProvider).OrderBy(p => p));
      Assert.Equal(4, FanartDatabase.categoryList.Count);
      Assert.Equal(2, FanartDatabase.ratioList.Count);
      Assert.Equal(2, FanartDatabase.dimensionList.Count);
      Assert.Equal(3, FanartDatabase.mediaList.Count);
      Assert.NotEqual(movieMedia.idMedia, keyed.idMedia);
      Assert.Equal("tt0042", FanartDatabase.GetMedia(keyed.idMedia).strKey);
      Assert.Equal(fullHd.idDimension, FanartDatabase.GetImage("/fanart/42-2.jpg").idDimension);
      Assert.Equal(3, FanartDatabase.imageList.Count);
      Assert.Equal("/fanart/bad.jpg", FanartDatabase.GetBlacklist("http://bad/1.jpg").strFilename);
      Assert.Equal("on", FanartDatabase.GetParam("Scraper").strValue);
      // Movie collections are looked up without case.
      Assert.NotNull(FanartDatabase.GetMovieCollection("alien"));
      Assert.Equal(2, FanartDatabase.recordLabelList.Count);
      Assert.All(FanartDatabase.recordLabelAlbumList, a => Assert.Equal(FanartDatabase.GetRecordLabel("mb-asylum").idRecordLabel, a.idRecordLabel));
    }

    [Fact]
    public void LookUpsFindTheSeededItems()
    {
      Seed();
      Drain();

      // Null strKey with category and key: both images of the key-42 movie media.
      Assert.Equal(2, FanartDatabase.GetMedia("Backdrop", 42, null).Count);
      // A lookup by provider, category, key and strKey ignores the case of the strKey.
      Assert.Equal(albumMedia.idMedia, FanartDatabase.GetMedia("Fanart.tv", "Cover", 7, "MBID-BLUE").idMedia);
      Assert.Equal(2, FanartDatabase.GetMedia("Backdrop", 0).Count);
      Assert.Single(FanartDatabase.GetMedia("Backdrop", 2));
      // Categories given as a comma list. With the third argument at 0 or 1 all three images come
      // back; at 2 only the two images of the media that owns two are returned.
      Assert.Equal(3, FanartDatabase.GetMedia("Backdrop,Cover", false, 0).Count);
      Assert.Equal(3, FanartDatabase.GetMedia("Backdrop,Cover", false, 1).Count);
      Assert.Equal(2, FanartDatabase.GetMedia("Backdrop,Cover", false, 2).Count);
      Assert.Equal(new[] { "/fanart/blue.jpg" }, FanartDatabase.GetMedia("Cover", false, 0, 0, 0, 0).Select(m => m.Filename));
      Assert.Empty(FanartDatabase.GetMedia("Cover", true, 0, 0, 0, 0));
      // Asking for 501x500 excludes the only Cover image, which is 500x500.
      Assert.Empty(FanartDatabase.GetMedia("Cover", false, 501, 500, 0, 0));
      Assert.Equal(2, FanartDatabase.GetMedia("Movie", "Backdrop").Count);
      Assert.Equal(movieMedia.idMedia, FanartDatabase.GetMedia(movieMedia.idMedia).idMedia);
      // A lookup by filename ignores case.
      Assert.Equal(albumMedia.idMedia, FanartDatabase.GetMedia("/FANART/BLUE.JPG").idMedia);
      Assert.Single(FanartDatabase.GetMediaSourceImage("TheMovieDB", "Backdrop", 42, "http://tmdb/42-1.jpg"));
      Assert.Equal(2, FanartDatabase.GetMediaCount("Backdrop", "42"));
      Assert.Equal(2, FanartDatabase.GetMediaCount("Backdrop", "42", true, 0, 0));
      Assert.Equal(2, FanartDatabase.GetMediaCount("Backdrop", "42", false, 1080, 1920));
      Assert.Equal(0, FanartDatabase.GetMediaCount("Cover", "7", false, 500, 501));
      // Every seeded media has at least one image, so the count of media without an image is zero.
      Assert.Equal(0, FanartDatabase.GetMediaCountNoImage());
      Assert.Equal(movieMedia.idMedia, FanartDatabase.GetMediaCategoryKey("backdrop", "42").idMedia);
      Assert.Equal(new[] { "/fanart/42-2.jpg" }, FanartDatabase.GetMediaNoAttributes().Select(m => m.Filename));
      Assert.Equal("Backdrop", FanartDatabase.GetMediaType("/fanart/42-1.jpg").Category);
      // The key is passed as text here; "7" finds the album media.
      Assert.Equal(albumMedia.idMedia, FanartDatabase.GetMediaMBId("7").idMedia);
      Assert.Equal("TheMovieDB", FanartDatabase.GetProvider("themoviedb").strProvider);
      Assert.Equal(1.78, FanartDatabase.GetRatio(wide.idRatio).iRatio);
      // A ratio is found by its id or by its value.
      Assert.Equal(wide.idRatio, FanartDatabase.GetRatio(1.78).idRatio);
      Assert.Equal("Movie", FanartDatabase.GetCategory("movie").strCategory);
      Assert.Equal("Backdrop", FanartDatabase.GetCategory("Movie", "BACKDROP").strCategory);
      Assert.Equal(1920, FanartDatabase.GetDimension(fullHd.idDimension).iWidth);
      Assert.Equal(fullHd.idDimension, FanartDatabase.GetDimension(1080, 1920).idDimension);
      Assert.Equal(movieMedia.idMedia, FanartDatabase.GetImage(movieMedia.idMedia, "/fanart/42-1.jpg").idMedia);
      Assert.Equal(3, FanartDatabase.GetImages().Count);
      Assert.Equal(2, FanartDatabase.GetImages(movieMedia.idMedia).Count);
      // A subcategory name alone is not a top-level category, so HasCategory("Backdrop") is false.
      Assert.True(FanartDatabase.HasCategory("Movie") && FanartDatabase.HasCategory("Movie", "Backdrop") && !FanartDatabase.HasCategory("Backdrop"));
      Assert.True(FanartDatabase.HasDimension(fullHd.idDimension) && FanartDatabase.HasDimension(500, 500));
      Assert.True(FanartDatabase.HasImage("/fanart/42-1.jpg") && FanartDatabase.HasImage(albumMedia.idMedia, "/fanart/blue.jpg"));
      Assert.True(FanartDatabase.HasMedia(movieMedia.idMedia) && FanartDatabase.HasMedia("TheMovieDB", "Backdrop", 42, null));
      Assert.True(FanartDatabase.HasRatio(wide.idRatio) && FanartDatabase.HasRatio(1.0));
      Assert.True(FanartDatabase.IsMediaProtected("/fanart/42-1.jpg") && !FanartDatabase.IsMediaProtected("/fanart/blue.jpg"));
      // With a timestamp argument the result is album links; here both belong to the first label.
      Assert.Equal(new[] { "mbid-blue", "mbid-hejira" }, FanartDatabase.GetRecordLabels("2026-06-01").Select(r => r.AlbumMBId));
      // Of the two seeded labels only the second one, which has no album links, is returned as
      // old.
      Assert.Equal(new[] { "Reprise" }, FanartDatabase.GetOldRecordLabels().Select(r => r.strName));
      Assert.Equal(new[] { "mb-asylum", "mb-reprise" }, FanartDatabase.GetRecordLabels().Select(r => r.MBId));
      Assert.Equal(new[] { "mbid-blue", "mbid-hejira" }, FanartDatabase.GetRecordLabelAlbums().Select(r => r.albumMBId));

      // harmless mistakes: an unknown category, an unknown provider
      Assert.Empty(FanartDatabase.GetMedia("Poster", 42, null));
      Assert.False(FanartDatabase.HasProvider("Unknown"));
    }

    [Fact]
    public void LookUpsKeepToTheirCategoryKeyAndProviderAndFindImagesWithoutARatio()
    {
      Seed();
      provider tmdb = FanartDatabase.GetProvider("TheMovieDB");
      // ProcessCategories with a null subcategory gives the Movie category itself, so this media
      // sits beside Backdrop rather than under it.
      media poster = FanartDatabase.SetMedia(new media { idProvider = tmdb.idProvider, idCategory = FanartDatabase.ProcessCategories("Movie", null).idCategory, idKey = 42, isEnabled = true });
      // Same subcategory name under another parent is a separate category, as the Series lookup
      // below shows.
      media series = FanartDatabase.SetMedia(new media { idProvider = tmdb.idProvider, idCategory = FanartDatabase.ProcessCategories("Series", "Backdrop").idCategory, idKey = 44, isEnabled = true });
      media disabled = FanartDatabase.SetMedia(new media { idProvider = tmdb.idProvider, idCategory = movieMedia.idCategory, idKey = 43, isEnabled = false });
      FanartDatabase.SetImage(new image { idMedia = poster.idMedia, strFilename = "/fanart/42-poster.jpg", strSourcePath = "http://tmdb/42-1.jpg" });
      FanartDatabase.SetImage(new image { idMedia = series.idMedia, strFilename = "/fanart/44.jpg", idRatio = wide.idRatio });
      FanartDatabase.SetImage(new image { idMedia = disabled.idMedia, strFilename = "/fanart/43.jpg", idRatio = wide.idRatio });

      // Only the Series image is returned, so a Backdrop lookup stays inside its parent category.
      Assert.Equal(new[] { "/fanart/44.jpg" }, FanartDatabase.GetMedia("Series", "Backdrop").Select(m => m.Filename));
      Assert.Equal(3, FanartDatabase.GetMedia("Movie", "backdrop").Count);
      Assert.Equal(new[] { "/fanart/42-poster.jpg" }, FanartDatabase.GetMedia("Movie", null).Select(m => m.Filename));
      // The key-42 poster is under Movie, not Backdrop, so the count for Backdrop and 42 stays at
      // two.
      Assert.Equal(2, FanartDatabase.GetMediaCount("Backdrop", "42", true, 0, 0));
      Assert.Equal(1, FanartDatabase.GetMediaCount("Cover", "7", false, 0, 0));
      // The poster has neither ratio nor dimension, so it joins the no-attributes list.
      Assert.Contains("/fanart/42-poster.jpg", FanartDatabase.GetMediaNoAttributes().Select(m => m.Filename));
      // The source path exists, but under another provider and category, so nothing is found.
      Assert.Empty(FanartDatabase.GetMediaSourceImage("Fanart.tv", "Cover", 42, "http://tmdb/42-1.jpg"));
    }

    [Fact]
    public void SubCategoriesRecordLabelsAndNewSourcePathsReadBackAsStored()
    {
      Seed();
      Drain();
      category seriesBackdrop = FanartDatabase.ProcessCategories("Series", "Backdrop");
      // A second ProcessCategories call with the same names returns the existing category rather
      // than adding one.
      Assert.Equal(seriesBackdrop.idCategory, FanartDatabase.ProcessCategories("Series", "Backdrop").idCategory);
      FanartDatabase.SetRecordLabel(new recordlabel { MBId = "4a2d7fdd-9f1d-4c4e-8e6b-3a3b2b5c9d10", strName = "Nonesuch", strTimestamp = "2026-01-15" });
      // The upper-case album MBID matches the seeded lower-case link. After the reload, the link
      // found as "mbid-hejira" points to the second label.
      FanartDatabase.SetRecordLabelAlbum(new recordlabelalbum { idRecordLabel = FanartDatabase.GetRecordLabel("mb-reprise").idRecordLabel, albumMBId = "MBID-HEJIRA" });
      // A stored filename with a new source path updates that image's source path.
      FanartDatabase.SetImage(new image { idMedia = movieMedia.idMedia, strFilename = "/fanart/42-1.jpg", strSourcePath = "http://tmdb/42-1-new.jpg", idRatio = wide.idRatio });
      Drain();

      FanartDatabase.InitializeData(true);
      Assert.Equal("Nonesuch", FanartDatabase.GetRecordLabel("4a2d7fdd-9f1d-4c4e-8e6b-3a3b2b5c9d10").strName);
      Assert.Equal(FanartDatabase.GetRecordLabel("mb-reprise").idRecordLabel, FanartDatabase.recordLabelAlbumList.Find(a => a.albumMBId == "mbid-hejira").idRecordLabel);
      Assert.Equal("http://tmdb/42-1-new.jpg", FanartDatabase.GetImage("/fanart/42-1.jpg").strSourcePath);
    }

    [Fact]
    public void DeletesLeaveTheCacheAndTheFile()
    {
      Seed();
      // Thirty 500-character blacklist rows give the deletes below enough data that removing it
      // leaves pages on the free list.
      for (int i = 0; i < 30; i++)
      {
        FanartDatabase.SetBlacklist(new blacklist { strOnlineName = "http://bad/" + i, strFilename = new string('x', 500) });
      }
      FanartDatabase.SetMovieCollectionFanart(new moviecollectionfanart { strName = "Alien" });
      FanartDatabase.SetParam(new param { strParam = "Scraper", strValue = "on" });
      // This media has no images and no category or key, so none of the targeted deletes reach it.
      // Only the clear-down removes it.
      media orphan = FanartDatabase.SetMedia(new media { idProvider = 1 });

      FanartDatabase.DeleteImage("/fanart/42-2.jpg");
      FanartDatabase.DeleteMediaForMovie(42);
      FanartDatabase.DeleteMedia("Cover", "2026-06-01");
      FanartDatabase.DeleteBlacklist();
      FanartDatabase.DeleteMovieCollection("ALIEN");
      FanartDatabase.DeleteParam("Scraper");
      FanartDatabase.DeleteRecordLabelAlbum();
      FanartDatabase.DeleteRecordLabel();
      Drain();
      // Deletes alone leave freed pages; VacuumFanartDatabase must bring the count to zero.
      Assert.NotEqual("0", Read(StorageHelper.FanartDatabaseDisk, "PRAGMA freelist_count").Single());
      FanartDatabase.VacuumFanartDatabase();
      Assert.Equal("0", Read(StorageHelper.FanartDatabaseDisk, "PRAGMA freelist_count").Single());

      Assert.True(FanartDatabase.HasMedia(orphan.idMedia));
      // ClearDownFanartDB returns true and empties all seven tables, together with the media,
      // image and record-label caches.
      Assert.True(FanartDatabase.ClearDownFanartDB());
      Drain();

      foreach (string table in new[] { "image", "media", "blacklist", "moviecollectionfanart", "param", "recordlabel", "recordlabelalbum" })
      {
        Assert.Empty(Read(StorageHelper.FanartDatabaseDisk, "SELECT * FROM " + table));
      }
      Assert.Empty(FanartDatabase.mediaList);
      Assert.Empty(FanartDatabase.imageList);
      Assert.Empty(FanartDatabase.recordLabelList);
    }

    [Fact]
    public void DeletingByIdRemovesTheMediaWithItsImages()
    {
      Seed();
      FanartDatabase.DeleteImage(FanartDatabase.GetImage("/fanart/42-2.jpg").idImage);
      // Deleting the album media by id also takes its image, leaving only the first movie image
      // and the movie media.
      FanartDatabase.DeleteMedia(albumMedia.idMedia);
      Drain();

      Assert.Equal(new[] { "/fanart/42-1.jpg" }, Read(StorageHelper.FanartDatabaseDisk, "SELECT strFilename FROM image"));
      Assert.Equal(new[] { movieMedia.idMedia.ToString() }, Read(StorageHelper.FanartDatabaseDisk, "SELECT idMedia FROM media"));
    }

    [Fact]
    public void DeletingAnImageThatIsNotStoredLeavesTheQueueWriting()
    {
      Seed();
      // Neither the unknown id nor the empty filename matches a row. The param queued after them
      // is still written and all three images remain.
      FanartDatabase.DeleteImage(99999);
      FanartDatabase.DeleteImage("");
      FanartDatabase.SetParam(new param { strParam = "After", strValue = "1" });
      Drain();

      Assert.Equal(new[] { "1" }, Read(StorageHelper.FanartDatabaseDisk, "SELECT strValue FROM param WHERE strParam = 'After'"));
      Assert.Equal(3, Read(StorageHelper.FanartDatabaseDisk, "SELECT idImage FROM image").Count);
    }
  }
}
