/*
 * Exercises DSLiteDatabaseAPI against a real SQLite file. The fixture connects and builds the
 * seven tables once, and each test writes rows under fresh ids, reads them back through the API's
 * getters and checks the parsed numbers, texts and return codes. Every test shares that one
 * connected database, so each test finds its rows by its own screen, zone or clip id rather than
 * by totals. A return of 0 means success; -1 means failure, with ErrorMessage set.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Bindings;
using SQLite;
using Xunit;

namespace DSLite.Tests
{
    /// <summary>
    /// Makes a fresh database file the way MainWindow.InitializeDB does, after one call made
    /// before any Connect. DSLiteDatabaseAPI is static, so its tests live in this one class and
    /// run one after another.
    /// </summary>
    public class DatabaseFixture
    {
        /// <summary>
        /// A new GUID in the name means the file does not exist yet, which the constructor asserts
        /// before Connect.
        /// </summary>
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dslite_" + Guid.NewGuid() + ".db");
        public int ResultBeforeConnect { get; }
        public string ErrorBeforeConnect { get; }

        public DatabaseFixture()
        {
            // This is the only code that surely runs before Connect. The result and message are
            // saved here so that CallsFailWithMessageBeforeConnectOrOnBadSql can check them
            // whatever order the tests run in.
            ResultBeforeConnect = DSLiteDatabaseAPI.InsertZone("z0", "zone", "0", "0", "100", "100", false, false);
            ErrorBeforeConnect = DSLiteDatabaseAPI.ErrorMessage;

            Assert.False(File.Exists(Path));
            // Each Create call runs after Connect and must return 0 on the new file; a second call
            // fails, as the bad-SQL test shows.
            Assert.Equal(0, DSLiteDatabaseAPI.Connect(Path));
            Assert.Equal(0, DSLiteDatabaseAPI.CreateScreenTable());
            Assert.Equal(0, DSLiteDatabaseAPI.CreateZoneTable());
            Assert.Equal(0, DSLiteDatabaseAPI.CreateMediaTable());
            Assert.Equal(0, DSLiteDatabaseAPI.CreateMarqueeTable());
            Assert.Equal(0, DSLiteDatabaseAPI.CreateLayoutTable());
            Assert.Equal(0, DSLiteDatabaseAPI.CreatePlaylistTable());
            Assert.Equal(0, DSLiteDatabaseAPI.CreateTemplateTable());
        }
    }

    /// <summary>
    /// xUnit builds one DatabaseFixture for this class and hands the same instance to the
    /// constructor of every test.
    /// </summary>
    public class DatabaseTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture m_db;

        public DatabaseTests(DatabaseFixture db)
        {
            m_db = db;
        }

        /// <summary>
        /// Fresh ids keep each test's rows from colliding with rows other tests left in the shared
        /// file.
        /// </summary>
        private static string NewID()
        {
            return Utility.GuidUtility.NewGuid();
        }

        /// <summary>
        /// Returns the item the getter filled. An id with no row still returns 0 and gives an item
        /// whose Name is null, which the delete checks rely on.
        /// </summary>
        private static MeterialItem Media(string id)
        {
            MeterialItem item = null;
            Assert.Equal(0, DSLiteDatabaseAPI.GetMedia(id, "s", ref item));
            return item;
        }

        private static MeterialItem Marquee(string id)
        {
            MeterialItem item = null;
            Assert.Equal(0, DSLiteDatabaseAPI.GetMarquee(id, "s", ref item));
            return item;
        }

        [Fact]
        public void NewDatabaseHasAllTablesAndConnectsAgain()
        {
            List<string> tables = new List<string>();
            // A separate connection reads sqlite_master directly, so the table check does not go
            // through the API; ORDER BY name makes the result comparable with the sorted array.
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + m_db.Path))
            {
                connection.Open();
                SQLiteCommand command = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type='table' ORDER BY name", connection);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        tables.Add(reader.GetString(0));
                    }
                }
            }
            Assert.Equal(new[] { "DSL_Layout", "DSL_Marquee", "DSL_Media", "DSL_Playlist", "DSL_Screen", "DSL_Template", "DSL_Zone" }, tables);

            // Connecting again to the existing file must succeed and leave the tables readable.
            Assert.Equal(0, DSLiteDatabaseAPI.Connect(m_db.Path));
            Assert.True(DSLiteDatabaseAPI.IsConnected);
            List<ScreenItem> screens = null;
            Assert.Equal(0, DSLiteDatabaseAPI.GetScreens(ref screens));
        }

        [Fact]
        public void MediaIsStoredReadUpdatedAndDeleted()
        {
            string video = NewID(), image = NewID();
            // Length and size are passed as text. The video reads back as 125 seconds, shown as
            // "02:05", with a size of 2048.
            Assert.Equal(0, DSLiteDatabaseAPI.InsertMedia(video, "video", "clip.wmv", @"C:\media", "125", "2048", false));
            Assert.Equal(0, DSLiteDatabaseAPI.InsertMedia(image, "image", "photo.png", @"C:\pictures", "65", "512", true));

            MeterialItem item = Media(video);
            Assert.Equal("clip.wmv", item.Name);
            Assert.Equal(125, item.TotalLength);
            Assert.Equal(2048, item.FileSize);
            Assert.Equal("02:05", item.Duration);
            // A video's thumbnail is a jpg in a Thumbnail folder, named after the file, and it
            // gets no Minutes. An image's thumbnail is its own path, and its 65 seconds split into
            // "1" and "5".
            Assert.EndsWith(@"Thumbnail\clip.wmv.jpg", item.Thumbnail);
            Assert.Null(item.Minutes);

            item = Media(image);
            Assert.True(item.IsMute);
            Assert.Equal(@"C:\pictures\photo.png", item.Thumbnail);
            Assert.Equal("01:05", item.Duration);
            Assert.Equal("1", item.Minutes);
            Assert.Equal("5", item.Seconds);

            // The single-field updates that follow override UpdateMedia: the length 30 becomes 200
            // and IsMute true becomes false, while the name, folder and size 99 stay as
            // UpdateMedia wrote them.
            Assert.Equal(0, DSLiteDatabaseAPI.UpdateMedia(video, "other.mp4", @"D:\m", "30", "99", true));
            Assert.Equal(0, DSLiteDatabaseAPI.UpdateMediaIsMute(video, false));
            Assert.Equal(0, DSLiteDatabaseAPI.UpdateMediaContentLength(video, "200"));
            Assert.Equal(0, DSLiteDatabaseAPI.UpdateMediaAngle(video, "90"));
            item = Media(video);
            Assert.Equal(("other.mp4", @"D:\m", 200.0, 99L, false, 90), (item.Name, item.FolderPath, item.TotalLength, item.FileSize, item.IsMute, item.Angle));

            Assert.Equal(0, DSLiteDatabaseAPI.DeleteMedia(video));
            Assert.Null(Media(video).Name);
        }

        [Fact]
        public void MarqueeIsStoredReadUpdatedAndDeleted()
        {
            string id = NewID();
            Assert.Equal(0, DSLiteDatabaseAPI.InsertMarquee(id, "marquee", "news", "hello", "#FFFFFFFF", "#FF000000",
                true, false, false, false, false, "2", "0", "24", "Arial", "30"));
            MeterialItem item = Marquee(id);
            // The length "30" reads back as TotalLength 30.0 and Duration "00:30"; after
            // UpdateMarqueeLength with "75" it reads "01:15".
            Assert.Equal(("news", "hello", "#FFFFFFFF", "#FF000000", true, 2, 0, 24, "Arial", 30.0, "00:30"),
                (item.Name, item.MarqueeText, item.Foreground, item.Background, item.IsCommon, item.Speed, item.Direction, item.FontSize, item.FontFamily, item.TotalLength, item.Duration));

            Assert.Equal(0, DSLiteDatabaseAPI.UpdateMarqueeText(id, "world"));
            Assert.Equal(0, DSLiteDatabaseAPI.UpdateMarqueeFontSize(id, "36"));
            Assert.Equal(0, DSLiteDatabaseAPI.UpdateMarqueeFontFamily(id, "Verdana"));
            Assert.Equal(0, DSLiteDatabaseAPI.UpdateMarqueeSpeed(id, "3"));
            Assert.Equal(0, DSLiteDatabaseAPI.UpdateMarqueeDirection(id, "1"));
            Assert.Equal(0, DSLiteDatabaseAPI.UpdateMarqueeForeColor(id, "#FFFF0000"));
            Assert.Equal(0, DSLiteDatabaseAPI.UpdateMarqueeBackColor(id, "#FF00FF00"));
            Assert.Equal(0, DSLiteDatabaseAPI.UpdateMarqueeLength(id, "75"));
            item = Marquee(id);
            Assert.Equal(("world", 36, "Verdana", 3, 1, "#FFFF0000", "#FF00FF00", 75.0, "01:15"),
                (item.MarqueeText, item.FontSize, item.FontFamily, item.Speed, item.Direction, item.Foreground, item.Background, item.TotalLength, item.Duration));

            Func<MeterialItem, bool[]> flags = m => new[] { m.IsCommon, m.IsBold, m.IsItalic, m.IsStrikeThrough, m.IsUnderline };
            Func<string, int>[] checks = { DSLiteDatabaseAPI.CheckMarqueeIsCommon, DSLiteDatabaseAPI.CheckMarqueeIsBold,
                DSLiteDatabaseAPI.CheckMarqueeIsItalic, DSLiteDatabaseAPI.CheckMarqueeIsStrikeThrough, DSLiteDatabaseAPI.CheckMarqueeIsUnderline };
            // Goes from CheckMarqueeIsUnderline back to CheckMarqueeIsCommon, and each call must
            // leave only its own flag of the five set. Because IsCommon was set by the insert, the
            // first call proves that a check clears the other flags rather than only setting its
            // own.
            for (int i = checks.Length - 1; i >= 0; i--)
            {
                Assert.Equal(0, checks[i](id));
                bool[] expected = new bool[5];
                expected[i] = true;
                Assert.Equal(expected, flags(Marquee(id)));
            }

            Assert.Equal(0, DSLiteDatabaseAPI.DeleteMarquee(id));
            Assert.Null(Marquee(id).Name);
        }

        [Fact]
        public void ZonesAreLinkedUpdatedAndRemoved()
        {
            string screen = NewID(), a = NewID(), b = NewID();
            Assert.Equal(0, DSLiteDatabaseAPI.InsertZone(a, "Zone A", "0", "0", "50", "100", false, false));
            Assert.Equal(0, DSLiteDatabaseAPI.InsertZone(b, "Zone B", "50", "0", "50", "100", true, true));
            Assert.Equal(0, DSLiteDatabaseAPI.InsertLayout(screen, a));
            Assert.Equal(0, DSLiteDatabaseAPI.InsertLayout(screen, b));

            List<ZoneItem> zones = null;
            Assert.Equal(0, DSLiteDatabaseAPI.GetZonesByScreenID(screen, ref zones));
            // The test does not rely on the order GetZonesByScreenID returns; an ordinal sort by
            // name puts "Zone A" at index 0.
            zones.Sort((x, y) => string.CompareOrdinal(x.ZoneName, y.ZoneName));
            Assert.Equal(2, zones.Count);
            Assert.Equal((b, 50, 0, 50, 100, true, true), (zones[1].ID, zones[1].Left, zones[1].Top, zones[1].Width, zones[1].Height, zones[1].IsMute, zones[1].IsStretched));

            Assert.Equal(0, DSLiteDatabaseAPI.UpdateZone(a, "Zone A2", "10", "20", "30", "40"));
            // The overload without a name moves and resizes zone b and keeps its name "Zone B".
            Assert.Equal(0, DSLiteDatabaseAPI.UpdateZone(b, "60", "5", "40", "95"));
            Assert.Equal(0, DSLiteDatabaseAPI.UpdateZoneIsMute(a, true));
            Assert.Equal(0, DSLiteDatabaseAPI.UpdateZoneIsStretched(b, false));
            DSLiteDatabaseAPI.GetZonesByScreenID(screen, ref zones);
            zones.Sort((x, y) => string.CompareOrdinal(x.ZoneName, y.ZoneName));
            Assert.Equal(("Zone A2", 10, 20, 30, 40, true), (zones[0].ZoneName, zones[0].Left, zones[0].Top, zones[0].Width, zones[0].Height, zones[0].IsMute));
            Assert.Equal(("Zone B", 60, 5, 40, 95, false), (zones[1].ZoneName, zones[1].Left, zones[1].Top, zones[1].Width, zones[1].Height, zones[1].IsStretched));

            // After a is unlinked from the screen and b is deleted, the screen has no zones left.
            Assert.Equal(0, DSLiteDatabaseAPI.DeleteLayout(screen, a));
            // The editor deletes a zone before its layout link.
            Assert.Equal(0, DSLiteDatabaseAPI.DeleteZone(b));
            DSLiteDatabaseAPI.GetZonesByScreenID(screen, ref zones);
            Assert.Empty(zones);
        }

        [Fact]
        public void ScreensAreStoredAndUpdated()
        {
            string id = NewID();
            // The "2" and "1" given here are replaced by UpdateScreenLayout with LayoutType 3 and
            // SubType 4. The later audio path and the two flag updates likewise replace what
            // UpdateScreen wrote.
            Assert.Equal(0, DSLiteDatabaseAPI.InsertScreen(id, "primary", "DISPLAY1", "0", "0", "1920", "1080", "", "2", "1", false));
            Assert.Equal(0, DSLiteDatabaseAPI.UpdateScreen(id, "primary", "DISPLAY1", "10", "20", "1280", "720", @"C:\a.mp3", true));
            Assert.Equal(0, DSLiteDatabaseAPI.UpdateScreenLayout(id, "3", "4"));
            Assert.Equal(0, DSLiteDatabaseAPI.UpdateScreenAudioPath(id, @"C:\b.mp3"));
            Assert.Equal(0, DSLiteDatabaseAPI.UpdateScreenIsBackgroundMusicOpened(id, false));
            Assert.Equal(0, DSLiteDatabaseAPI.UpdateScreenIsPlayOut(id, false));

            List<ScreenItem> screens = null;
            Assert.Equal(0, DSLiteDatabaseAPI.GetScreens(ref screens));
            // GetScreens returns every stored screen, so this one is picked out by its id.
            ScreenItem s = screens.Find(x => x.ID == id);
            Assert.Equal(("primary", 10, 20, 1280, 720, @"C:\b.mp3", 3, 4, false, false),
                (s.Type, s.Left, s.Top, s.Width, s.Height, s.AudioPath, s.LayoutType, s.SubType, s.IsBackgroundMusicOpened, s.IsPlayOut));
        }

        [Fact]
        public void PlaylistKeepsOrderCountsClipsAndSumsLengths()
        {
            string zone = NewID(), m1 = NewID(), m2 = NewID(), v1 = NewID(), v2 = NewID();
            DSLiteDatabaseAPI.InsertMarquee(m1, "marquee", "a", "a", "#0", "#0", true, false, false, false, false, "1", "0", "12", "Arial", "30");
            DSLiteDatabaseAPI.InsertMarquee(m2, "marquee", "b", "b", "#0", "#0", true, false, false, false, false, "1", "0", "12", "Arial", "45");
            DSLiteDatabaseAPI.InsertMedia(v1, "video", "a.mp4", "C:", "120", "1", false);
            DSLiteDatabaseAPI.InsertMedia(v2, "image", "b.png", "C:", "60", "1", false);

            // The starting values 7 and -1 show that an empty zone sets both outputs to 0 rather
            // than leaving them as they were.
            UInt64 total = 7;
            Assert.Equal(0, DSLiteDatabaseAPI.GetMaxDuration(zone, ref total));
            Assert.Equal(0UL, total);
            int max = -1;
            Assert.Equal(0, DSLiteDatabaseAPI.GetZoneMaxSeq(zone, ref max));
            Assert.Equal(0, max);

            Assert.Equal(0, DSLiteDatabaseAPI.InsertPlaylist(zone, "marquee", m1, 1));
            Assert.Equal(0, DSLiteDatabaseAPI.InsertPlaylist(zone, "marquee", m2, 2));
            Assert.Equal(0, DSLiteDatabaseAPI.InsertPlaylist(zone, "video", v1, 3));
            Assert.Equal(0, DSLiteDatabaseAPI.InsertPlaylist(zone, "image", v2, 4));
            // Marquee and media lengths are summed together: 30 + 45 + 120 + 60 = 255. The highest
            // seq given is 4.
            Assert.Equal(0, DSLiteDatabaseAPI.GetMaxDuration(zone, ref total));
            Assert.Equal(255UL, total);
            DSLiteDatabaseAPI.GetZoneMaxSeq(zone, ref max);
            Assert.Equal(4, max);

            // With m1 moved to seq 9, the list comes back in ascending seq order: m2 (2), v1 (3),
            // v2 (4), m1 (9). Index 2 is therefore the image.
            Assert.Equal(0, DSLiteDatabaseAPI.UpdatePlaylistSeq(zone, m1, 9));
            List<PlaylistItem> list = null;
            Assert.Equal(0, DSLiteDatabaseAPI.GetPlaylistByZoneID(zone, ref list));
            Assert.Equal(new[] { m2, v1, v2, m1 }, list.ConvertAll(p => p.ClipID));
            Assert.Equal("image", list[2].Type);

            int count = -1;
            // ClipExist counts the playlist rows that use the clip: 1 while v1 is in the zone,
            // then 0 after DeletePlaylist, even though v1's media row remains.
            Assert.Equal(0, DSLiteDatabaseAPI.ClipExist(v1, ref count));
            Assert.Equal(1, count);
            Assert.Equal(0, DSLiteDatabaseAPI.DeletePlaylist(zone, v1));
            DSLiteDatabaseAPI.ClipExist(v1, ref count);
            Assert.Equal(0, count);
        }

        [Fact]
        public void TemplatesAreCountedInsertedAndUpdated()
        {
            string screen = NewID();
            int count = -1;
            // For a screen with no templates, the count is 0, and GetTemplate still returns 0 but
            // sets the value to null, replacing "x".
            Assert.Equal(0, DSLiteDatabaseAPI.TemplateExist(screen, ref count));
            Assert.Equal(0, count);
            string value = "x";
            Assert.Equal(0, DSLiteDatabaseAPI.GetTemplate(screen, "T3", ref value));
            Assert.Null(value);

            Assert.Equal(0, DSLiteDatabaseAPI.InsertTemplate(screen, "T3", "50"));
            Assert.Equal(0, DSLiteDatabaseAPI.InsertTemplate(screen, "T2", "30"));
            // UpdateTemplate changes T3 in place, so the screen still has two rows and T3 reads
            // "65".
            Assert.Equal(0, DSLiteDatabaseAPI.UpdateTemplate(screen, "T3", "65"));
            DSLiteDatabaseAPI.TemplateExist(screen, ref count);
            Assert.Equal(2, count);
            DSLiteDatabaseAPI.GetTemplate(screen, "T3", ref value);
            Assert.Equal("65", value);
        }

        [Fact]
        public void CallsFailWithMessageBeforeConnectOrOnBadSql()
        {
            // These are the results the fixture saved before Connect; the message includes the SQL
            // text that failed.
            Assert.Equal(-1, m_db.ResultBeforeConnect);
            Assert.Contains("INSERT INTO DSL_Zone", m_db.ErrorBeforeConnect);

            // A second insert of the same id breaks the primary key.
            string id = NewID();
            Assert.Equal(0, DSLiteDatabaseAPI.InsertZone(id, "z", "0", "0", "1", "1", false, false));
            // ErrorMessage is cleared before each failing call so that Contains sees that call's
            // message and not an earlier one.
            DSLiteDatabaseAPI.ErrorMessage = null;
            Assert.Equal(-1, DSLiteDatabaseAPI.InsertZone(id, "z", "0", "0", "1", "1", false, false));
            Assert.Contains("UNIQUE", DSLiteDatabaseAPI.ErrorMessage);
            DSLiteDatabaseAPI.ErrorMessage = null;
            // The fixture has already made the zone table, so making it again fails.
            Assert.Equal(-1, DSLiteDatabaseAPI.CreateZoneTable());
            Assert.Contains("already exists", DSLiteDatabaseAPI.ErrorMessage);
        }

        [Fact]
        public void QuotesAreStoredAsGiven()
        {
            string screen = NewID(), zone = NewID(), marquee = NewID();
            // Apostrophes in a zone name, and quotes in marquee text and a font family, must come
            // back unchanged after both insert and update.
            Assert.Equal(0, DSLiteDatabaseAPI.InsertZone(zone, "O'Brien's zone", "0", "0", "1", "1", false, false));
            DSLiteDatabaseAPI.InsertLayout(screen, zone);
            List<ZoneItem> zones = null;
            DSLiteDatabaseAPI.GetZonesByScreenID(screen, ref zones);
            Assert.Equal("O'Brien's zone", zones[0].ZoneName);

            DSLiteDatabaseAPI.InsertMarquee(marquee, "marquee", "n", "t", "#0", "#0", true, false, false, false, false, "1", "0", "12", "Arial", "5");
            Assert.Equal(0, DSLiteDatabaseAPI.UpdateMarqueeText(marquee, "it's \"quoted\""));
            Assert.Equal(0, DSLiteDatabaseAPI.UpdateMarqueeFontFamily(marquee, "Tom's Font"));
            MeterialItem item = Marquee(marquee);
            Assert.Equal(("it's \"quoted\"", "Tom's Font"), (item.MarqueeText, item.FontFamily));
        }
    }
}
