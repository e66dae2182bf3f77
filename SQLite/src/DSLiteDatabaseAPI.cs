/*
 * Stores and loads screens, the zones placed on them, each zone's ordered playlist, media files,
 * scrolling marquee texts and per-screen template values in a SQLite database, all through one
 * static SQLiteWrapper. Connect hands a database path to that wrapper, and the other methods run
 * their SQL through the same wrapper. Some pass escaped SQL text to the wrapper; others build
 * parameterized SQLiteCommand objects on the wrapper's m_connection. Every database method holds
 * the static c_accessLock for its whole body, so calls from different threads run one at a time
 * and never share the wrapper's open reader. Methods return 0 on success and -1 on failure, with
 * the reason in ErrorMessage, and read methods hand results back through ref arguments. Rows link
 * by 36-character ID strings: a screen links to zones through DSL_Layout, and each zone's playlist
 * rows point at media or marquee rows.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data;

using Utility;
using Bindings;

namespace SQLite
{
    public class DSLiteDatabaseAPI
    {
        /// <summary>
        /// The one wrapper behind every call. It carries the connection, the current reader and its
        /// own ErrorMessage, so all methods share its state and only c_accessLock keeps them from
        /// overlapping.
        /// </summary>
        private static SQLiteWrapper c_wrapper = new SQLiteWrapper();
        /// <summary>
        /// Every database method sets this true when it reaches its success return, and every catch
        /// block sets it false. Apart from Connect, a non-zero status from the wrapper returns -1
        /// and leaves the flag as it was. So the flag records how the last call ended; it is not a
        /// live check of the connection.
        /// </summary>
        private static bool c_isConnected = false;
        /// <summary>
        /// This lock is taken around every database method body, so the shared wrapper, its reader
        /// and c_isConnected are touched by one thread at a time. No method here calls another
        /// while holding it.
        /// </summary>
        private static object c_accessLock = new object();

        /// <summary>
        /// 跳脫SQL字串常值中的單引號
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote so a value can sit inside a '...' SQL literal: it's
            // becomes it''s. A null input stays null, which string concatenation then treats as
            // empty.
            return value == null ? null : value.Replace("'", "''");
        }

        #region Database方法
        /// <summary>
        /// 保存錯誤訊息
        /// </summary>
        public static String ErrorMessage { get; set; }

        /// <summary>
        /// 是否成功連線至資料庫
        /// </summary>
        public static bool IsConnected { get { return c_isConnected; } }

        /// <summary>
        /// 連線至資料庫
        /// </summary>
        /// <returns>0:連線成功 , -1:連線失敗</returns>
        public static int Connect(string path)
        {
            // The whole connect runs under the lock, so no other call can use the wrapper while it
            // is connecting.
            lock (c_accessLock)
            {
                try
                {
                    // The wrapper reports failure through a non-zero status and its own
                    // ErrorMessage. That text is copied here with a tag naming this class and
                    // method.
                    if (c_wrapper.Connect(path) != 0)
                    {
                        c_isConnected = false;
                        ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [Connect] {0}", c_wrapper.ErrorMessage);
                        return -1;
                    }
                }
                catch (Exception e) { 
                    // An exception from the wrapper is handled the same way as a failure status:
                    // the flag drops and -1 is returned.
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [Connect] {0}", e.Message);
                    return -1;
                }

                // Reached only when the wrapper returned 0 without throwing.
                c_isConnected = true;
                return 0;
            }
        }
        #endregion

        #region 創建Table
        /// <summary>
        /// Creates DSL_Screen, keyed by ScreenID, with position and size, two layout codes, an
        /// optional audio path and two 0/1 flags. IsPlayOut defaults to 1, so screens added by
        /// InsertScreen start with it on. A plain CREATE TABLE fails when the table already exists,
        /// so a second call returns -1, whether the wrapper reports a status or throws.
        /// </summary>
        public static int CreateScreenTable()
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("CREATE TABLE [DSL_Screen] ([ScreenID] VARCHAR(36)  PRIMARY KEY NOT NULL, " +
                        "[Type] VARCHAR(10)  NOT NULL, [LayoutType] INTEGER DEFAULT '0'  NOT NULL, [SubType] INTEGER DEFAULT '0'  NOT NULL, [MonitorName] VARCHAR(500)  NULL, " +
                        "[LeftX] INTEGER DEFAULT '0' NOT NULL, [TopY] INTEGER DEFAULT '0' NOT NULL, [Width] INTEGER DEFAULT '0' NOT NULL, [Height] INTEGER DEFAULT '0' NOT NULL, " +
                        "[AudioPath] TEXT  NULL, [IsBackgroundMusicOpened] INTEGER DEFAULT '0' NOT NULL, [IsPlayOut] INTEGER DEFAULT '1' NOT NULL)") != 0)
                    {
                        // Unlike Connect, the wrapper's message is stored without a tag, and
                        // c_isConnected is left as it was.
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1; // Failed
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [CreateScreenTable] {0}", e.Message);
                    return -1;
                }

                // Success sets the flag true again, even if an earlier call had cleared it.
                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Creates DSL_Layout, the link table that places zones on screens. It has no primary key
        /// or unique constraint, so the same ScreenID/ZoneID pair can be stored more than once.
        /// SQLite accepts a FOREIGN KEY that names a table not yet created, so this can run before
        /// CreateZoneTable.
        /// </summary>
        public static int CreateLayoutTable()
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("CREATE TABLE [DSL_Layout] ([ScreenID] VARCHAR(36)  NOT NULL, [ZoneID] VARCHAR(36)  NOT NULL, " +
                        "FOREIGN KEY(ScreenID) REFERENCES DSL_Screen(ScreenID), FOREIGN KEY(ZoneID) REFERENCES DSL_Zone(ZoneID))") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [CreateLayoutTable] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Creates DSL_Zone, keyed by ZoneID. Its position and size are FLOAT columns, unlike the
        /// INTEGER columns of DSL_Screen, and IsMute and IsStretched default to 0.
        /// </summary>
        public static int CreateZoneTable()
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("CREATE TABLE [DSL_Zone] ([ZoneID] VARCHAR(36)  PRIMARY KEY NOT NULL, [ZoneName] VARCHAR(100)  NOT NULL, " +
                        "[LeftX] FLOAT DEFAULT '0' NOT NULL, [TopY] FLOAT DEFAULT '0' NOT NULL, [Width] FLOAT DEFAULT '0' NOT NULL, [Height] FLOAT DEFAULT '0' NOT NULL, " +
                        "[IsMute] INTEGER DEFAULT '0' NOT NULL, [IsStretched] INTEGER DEFAULT '0' NOT NULL)") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [CreateZoneTable] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Creates DSL_Playlist, one row per clip placed in a zone, with the play order in Seq.
        /// ClipID names either a DSL_Marquee row or a DSL_Media row depending on Type (see
        /// GetMaxDuration), so only ZoneID carries a foreign key.
        /// </summary>
        public static int CreatePlaylistTable()
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("CREATE TABLE [DSL_Playlist] ([ZoneID] VARCHAR(36)  NOT NULL, [ClipID] VARCHAR(36)  NOT NULL, [Type] VARCHAR(10)  NOT NULL, " +
                        "[Seq] INTEGER  DEFAULT '0' NOT NULL, FOREIGN KEY(ZoneID) REFERENCES DSL_Zone(ZoneID))") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [CreatePlaylistTable] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Creates DSL_Media. ContentLength is a BIGINT that GetMaxDuration sums per zone, while
        /// FileSize is text of up to 50 declared characters. Angle defaults to 0 and changes only
        /// through UpdateMediaAngle, because InsertMedia leaves it out.
        /// </summary>
        public static int CreateMediaTable()
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("CREATE TABLE [DSL_Media] ([MediaID] VARCHAR(36)  UNIQUE NOT NULL PRIMARY KEY, [Name] VARCHAR(500)  NOT NULL, " +
                        "[Type] VARCHAR(10)  NOT NULL, [FolderPath] TEXT  NOT NULL, [ContentLength] BIGINT DEFAULT '0' NOT NULL, [FileSize] VARCHAR(50)  NOT NULL, " +
                        "[IsMute] INTEGER DEFAULT '0' NOT NULL, [Angle] INTEGER DEFAULT '0' NOT NULL)") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [CreateMediaTable] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Creates DSL_Marquee with text, colours, direction, font settings, five 0/1 style flags
        /// and MarqueeLength. GetMaxDuration adds up MarqueeLength for a zone's marquee rows. Speed
        /// defaults to 1 and the style flags to 0.
        /// </summary>
        public static int CreateMarqueeTable()
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("CREATE TABLE [DSL_Marquee] ([MarqueeID] VARCHAR(36)  UNIQUE NOT NULL PRIMARY KEY, [Type] VARCHAR(10)  NOT NULL, " +
                        "[Name] VARCHAR(500)  NULL, [Text] TEXT  NULL, [ForeColor] VARCHAR(20)  NOT NULL, [BackColor] VARCHAR(20)  NOT NULL, [Direction] VARCHAR(6)  NOT NULL, " +
                        "[FontFamily] VARCHAR(20)  NOT NULL, [FontSize] INTEGER  NOT NULL, [IsCommon] INTEGER DEFAULT '0' NOT NULL, [IsBold] INTEGER DEFAULT '0' NOT NULL, " +
                        "[IsItalic] INTEGER DEFAULT '0' NOT NULL, [IsStrikeThrough] INTEGER DEFAULT '0' NOT NULL, [IsUnderLine] INTEGER DEFAULT '0' NOT NULL, " +
                        "[Speed] INTEGER DEFAULT '1' NOT NULL, [MarqueeLength] BIGINT DEFAULT '0' NOT NULL)") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [CreateMarqueeTable] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Creates DSL_Template: free-text values keyed by a screen and a Type string. No key or
        /// unique constraint stops two rows with the same ScreenID and Type; GetTemplate then
        /// returns whichever of them the reader yields first.
        /// </summary>
        public static int CreateTemplateTable()
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("CREATE TABLE [DSL_Template] ([ScreenID] VARCHAR(36)  NOT NULL, [Type] VARCHAR(10)  NOT NULL, [Value] TEXT  NOT NULL, " +
                        "FOREIGN KEY(ScreenID) REFERENCES DSL_Screen(ScreenID))") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [CreateTemplateTable] {0}", e.Message);
                    return -1;
                }


                c_isConnected = true;
                return 0;
            }
        }
        #endregion

        #region Media Table
        /// <summary>
        /// Loads one DSL_Media row by MediaID into meterialItem, then derives its thumbnail path
        /// and duration text. A null meterialItem is replaced by a new one; an item passed in is
        /// filled in place. On a failed query the caller's reference becomes null. When no row
        /// matches, the call still returns 0, and the item keeps what it held, with ID unset.
        /// </summary>
        public static int GetMedia(string guid, string timeUnit, ref MeterialItem meterialItem)
        {
            lock (c_accessLock)
            {
                if (meterialItem == null)
                {
                    meterialItem = new MeterialItem();
                }

                try
                {
                    // guid goes through EscapeSql because it is pasted into the SQL text between
                    // quotes.
                    if (c_wrapper.ExecuteQuery("SELECT Name,Type,FolderPath,ContentLength,FileSize,IsMute,Angle FROM DSL_Media WHERE MediaID='" + EscapeSql(guid) + "'") != 0)
                    {
                        // Setting the ref to null tells the caller there is no usable item, even
                        // if one was passed in.
                        meterialItem = null;
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    meterialItem = null;
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [GetMedia] {0}", e.Message);
                    return -1;
                }

                // Only the first row is read; MediaID is the primary key, so there is at most one.
                if (c_wrapper.Read())
                {
                    meterialItem.ID = guid;
                    meterialItem.Name = c_wrapper.ReadString("Name");
                    meterialItem.Type = c_wrapper.ReadString("Type");
                    meterialItem.FolderPath = c_wrapper.ReadString("FolderPath");
                    meterialItem.TotalLength = c_wrapper.ReadULong("ContentLength");
                    meterialItem.FileSize = c_wrapper.ReadLong("FileSize");
                    // Stored flags are 0 or 1; any value other than 1 reads as false.
                    meterialItem.IsMute = c_wrapper.ReadInt("IsMute") == 1 ? true : false;
                    meterialItem.Angle = c_wrapper.ReadInt("Angle");
                }

                // Releases the wrapper's reader before the next call runs a query on the same
                // wrapper.
                c_wrapper.ClearReader();

                // AppDomain's BaseDirectory normally ends with a separator, so a base of C:\App\
                // gives C:\App\Thumbnail.
                string path = string.Format(@"{0}Thumbnail", AppDomain.CurrentDomain.BaseDirectory);
                // Only "video" and "image" get a thumbnail and a duration. Any other Type,
                // including null, falls to default and leaves both unset.
                switch (meterialItem.Type)
                {
                    case "video":
                        // A video's thumbnail is a JPEG named after the media name in the
                        // Thumbnail folder: the name intro gives C:\App\Thumbnail\intro.jpg.
                        meterialItem.Thumbnail = string.Format(@"{0}\{1}.jpg", path, meterialItem.Name);
                        meterialItem.Duration = TimeUtility.SecondsToTimeString2(meterialItem.TotalLength);
                        break;
                    case "image":
                        // An image is its own thumbnail: the full path FolderPath\Name.
                        meterialItem.Thumbnail = string.Format(@"{0}\{1}", meterialItem.FolderPath, meterialItem.Name);
                        meterialItem.Duration = TimeUtility.SecondsToTimeString2(meterialItem.TotalLength);

                        double second = 0, minute = 0;
                        // DsConvert fills second and minute from TotalLength through ref. Both are
                        // then stored as text using the current culture's number formatting.
                        TimeUtility.DsConvert(meterialItem.TotalLength, ref second, ref minute);
                        meterialItem.Seconds = second.ToString();
                        meterialItem.Minutes = minute.ToString();
                        break;
                    default:
                        break;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Adds a DSL_Media row through a parameterized command on the wrapper's connection, so
        /// names and paths containing quotes need no escaping. Angle is not written and takes the
        /// column default 0. contentLength arrives as a string; the column's integer affinity
        /// stores a numeric string such as 120 as the integer 120. Errors here surface only as
        /// exceptions; a duplicate MediaID breaks the primary key and returns -1.
        /// </summary>
        public static int InsertMedia(string guid, string type, string name, string folderPath, string contentLength, string fileSize, bool isMute)
        {
            lock (c_accessLock)
            {
                try
                {
                    // The using block disposes only the command; the connection belongs to the
                    // wrapper and stays with it.
                    using (SQLiteCommand command = new SQLiteCommand(c_wrapper.m_connection))
                    {
                        command.CommandText = "INSERT INTO DSL_Media (MediaID,Type,Name,FolderPath,ContentLength,FileSize,IsMute) VALUES (@guid,@type,@name,@folderPath,@contentLength,@fileSize,@isMute)";
                        // Parameters are added here and filled by index below, so the two lists
                        // must stay in the same order. The SQL binds them by name.
                        command.Parameters.Add(new SQLiteParameter(@"@guid", DbType.String, 36));
                        command.Parameters.Add(new SQLiteParameter(@"@type", DbType.String, 10));
                        command.Parameters.Add(new SQLiteParameter(@"@name", DbType.String, 500));
                        command.Parameters.Add(new SQLiteParameter(@"@folderPath", DbType.String));
                        command.Parameters.Add(new SQLiteParameter(@"@contentLength", DbType.String, 50));
                        command.Parameters.Add(new SQLiteParameter(@"@fileSize", DbType.String, 50));
                        command.Parameters.Add(new SQLiteParameter(@"@isMute", DbType.Int32));

                        command.Parameters[0].Value = guid;
                        command.Parameters[1].Value = type;
                        command.Parameters[2].Value = name;
                        command.Parameters[3].Value = folderPath;
                        command.Parameters[4].Value = contentLength;
                        command.Parameters[5].Value = fileSize;
                        // true is stored as 1 and false as 0, matching the == 1 test that GetMedia
                        // uses when reading.
                        command.Parameters[6].Value = (isMute == true ? 1 : 0);

                        // The affected-row count is ignored; success means only that no exception
                        // was thrown.
                        command.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [InsertMedia] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Removes one media row by ID through escaped SQL text. DSL_Playlist rows that name this
        /// clip are not touched here; ClipExist counts them.
        /// </summary>
        public static int DeleteMedia(string guid)
        {
            lock (c_accessLock)
            {
                try
                {
                    // Both wrapper failure and exception lead to -1, but only the exception path
                    // clears c_isConnected.
                    if (c_wrapper.ExecuteNonQuery("DELETE FROM DSL_Media WHERE MediaID='" + EscapeSql(guid) + "'") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [DeleteMedia] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Rewrites the name, folder, length, size and mute flag of one media row, leaving Type and
        /// Angle as they are. If guid matches no row, the UPDATE changes nothing, and because the
        /// row count is ignored the method still returns 0.
        /// </summary>
        public static int UpdateMedia(string guid, string name, string folderPath, string contentLength, string fileSize, bool isMute)
        {
            lock (c_accessLock)
            {
                try
                {
                    using (SQLiteCommand command = new SQLiteCommand(c_wrapper.m_connection))
                    {
                        command.CommandText = "UPDATE DSL_Media SET Name=@name,FolderPath=@folderPath,ContentLength=@contentLength,FileSize=@fileSize,IsMute=@isMute WHERE MediaID=@guid";
                        // Here @guid is added last, so it is index 5. Keep the Add calls and the
                        // index assignments in step when editing.
                        command.Parameters.Add(new SQLiteParameter(@"@name", DbType.String, 500));
                        command.Parameters.Add(new SQLiteParameter(@"@folderPath", DbType.String));
                        command.Parameters.Add(new SQLiteParameter(@"@contentLength", DbType.String, 50));
                        command.Parameters.Add(new SQLiteParameter(@"@fileSize", DbType.String, 50));
                        command.Parameters.Add(new SQLiteParameter(@"@isMute", DbType.Int32));
                        command.Parameters.Add(new SQLiteParameter(@"@guid", DbType.String, 36));

                        command.Parameters[0].Value = name;
                        command.Parameters[1].Value = folderPath;
                        command.Parameters[2].Value = contentLength;
                        command.Parameters[3].Value = fileSize;
                        command.Parameters[4].Value = (isMute == true ? 1 : 0);
                        command.Parameters[5].Value = guid;

                        command.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [UpdateMedia] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Sets only IsMute. The boolean is written as the literal 1 or 0, so the escaped guid is
        /// the only caller text in this SQL.
        /// </summary>
        public static int UpdateMediaIsMute(string guid, bool isMute)
        {
            lock (c_accessLock)
            {
                try
                {
                    // The ternary yields an int, which concatenation turns into "1" or "0" inside
                    // the quotes.
                    if (c_wrapper.ExecuteNonQuery("UPDATE DSL_Media SET IsMute='" + (isMute == true ? 1 : 0) + "' WHERE MediaID='" + EscapeSql(guid) + "'") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [UpdateMediaIsMute] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Sets ContentLength from an escaped, quoted string; integer affinity stores a numeric
        /// string as a number. This is the value that GetMaxDuration sums for media rows.
        /// </summary>
        public static int UpdateMediaContentLength(string guid, string contentLength)
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("UPDATE DSL_Media SET ContentLength='" + EscapeSql(contentLength) + "' WHERE MediaID='" + EscapeSql(guid) + "'") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [UpdateMediaContentLength] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Sets Angle, which GetMedia reads back with ReadInt.
        /// </summary>
        public static int UpdateMediaAngle(string guid, string angle)
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("UPDATE DSL_Media SET Angle='" + EscapeSql(angle) + "' WHERE MediaID='" + EscapeSql(guid) + "'") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [UpdateMediaAngle] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }
        #endregion

        #region Marquee Table
        /// <summary>
        /// Loads one DSL_Marquee row into meterialItem. Null and failure handling match GetMedia: a
        /// null item is created, a failed query nulls the reference, and no match returns 0 with
        /// the item unchanged.
        /// </summary>
        public static int GetMarquee(string guid, string timeUnit, ref MeterialItem meterialItem)
        {
            lock (c_accessLock)
            {
                if (meterialItem == null)
                {
                    meterialItem = new MeterialItem();
                }


                try
                {
                    // The SELECT spells IsUnderline while the table declares IsUnderLine. SQLite
                    // matches column names without regard to case, so both refer to the same
                    // column.
                    if (c_wrapper.ExecuteQuery("SELECT Name,Type,Text,ForeColor,BackColor,Direction,FontSize,FontFamily,IsCommon,IsBold,IsItalic,IsStrikeThrough,IsUnderline,Speed,MarqueeLength FROM DSL_Marquee WHERE MarqueeID='" + EscapeSql(guid) + "'") != 0)
                    {
                        meterialItem = null;
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    meterialItem = null;
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [GetMarquee] {0}", e.Message);
                    return -1;
                }

                if (c_wrapper.Read())
                {
                    meterialItem.ID = guid;
                    meterialItem.Name = c_wrapper.ReadString("Name");
                    meterialItem.Type = c_wrapper.ReadString("Type");
                    meterialItem.MarqueeText = c_wrapper.ReadString("Text");
                    meterialItem.Foreground = c_wrapper.ReadString("ForeColor");
                    meterialItem.Background = c_wrapper.ReadString("BackColor");
                    meterialItem.Direction = c_wrapper.ReadInt("Direction");
                    meterialItem.FontSize = c_wrapper.ReadInt("FontSize");
                    meterialItem.FontFamily = c_wrapper.ReadString("FontFamily");
                    // Each style flag is true only when its stored value is exactly 1.
                    meterialItem.IsCommon = c_wrapper.ReadInt("IsCommon") == 1 ? true : false;
                    meterialItem.IsBold = c_wrapper.ReadInt("IsBold") == 1 ? true : false;
                    meterialItem.IsItalic = c_wrapper.ReadInt("IsItalic") == 1 ? true : false;
                    meterialItem.IsStrikeThrough = c_wrapper.ReadInt("IsStrikeThrough") == 1 ? true : false;
                    meterialItem.IsUnderline = c_wrapper.ReadInt("IsUnderline") == 1 ? true : false;
                    meterialItem.Speed = c_wrapper.ReadInt("Speed");
                    // MarqueeLength is read as a double here, while GetMaxDuration reads the
                    // zone's sum as an unsigned long.
                    meterialItem.TotalLength = c_wrapper.ReadDouble("MarqueeLength");

                    // The duration text is built only when a row was found; otherwise Duration
                    // keeps its previous value.
                    meterialItem.Duration = TimeUtility.SecondsToTimeString2(meterialItem.TotalLength);
                }

                c_wrapper.ClearReader();

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Adds a DSL_Marquee row through a parameterized command, so marquee text with quotes
        /// needs no escaping. The five style flags are written exactly as given; the
        /// one-style-at-a-time rule of the CheckMarqueeIs methods is not applied here.
        /// </summary>
        public static int InsertMarquee(string guid, string type, string name, string text, string foreColor, string backColor,
            bool isCommon, bool isBold, bool isItalic, bool isStrikeThrough, bool isUnderline, string speed,
            string direction, string fontSize, string fontFamily,string marqueeLength)
        {
            lock (c_accessLock)
            {
                try
                {
                    using (SQLiteCommand command = new SQLiteCommand(c_wrapper.m_connection))
                    {
                        command.CommandText = "INSERT INTO DSL_Marquee (MarqueeID,Type,Name,Text,ForeColor,BackColor,IsCommon,IsBold,IsItalic,IsStrikeThrough,IsUnderline,Speed,Direction,FontSize,FontFamily,MarqueeLength) VALUES (@guid,@type,@name,@text,@foreColor,@backColor,@isCommon,@isBold,@isItalic,@isStrikeThrough,@isUnderline,@speed,@direction,@fontSize,@fontFamily,@marqueeLength)";
                        // Sixteen parameters are added here and filled by index in the same order
                        // below. A new column needs an Add and an index assignment at matching
                        // positions.
                        command.Parameters.Add(new SQLiteParameter(@"@guid", DbType.String, 36));
                        command.Parameters.Add(new SQLiteParameter(@"@type", DbType.String, 10));
                        command.Parameters.Add(new SQLiteParameter(@"@name", DbType.String, 500));
                        command.Parameters.Add(new SQLiteParameter(@"@text", DbType.String));
                        command.Parameters.Add(new SQLiteParameter(@"@foreColor", DbType.String, 20));
                        command.Parameters.Add(new SQLiteParameter(@"@backColor", DbType.String, 20));
                        command.Parameters.Add(new SQLiteParameter(@"@isCommon", DbType.Int32));
                        command.Parameters.Add(new SQLiteParameter(@"@isBold", DbType.Int32));
                        command.Parameters.Add(new SQLiteParameter(@"@isItalic", DbType.Int32));
                        command.Parameters.Add(new SQLiteParameter(@"@isStrikeThrough", DbType.Int32));
                        command.Parameters.Add(new SQLiteParameter(@"@isUnderline", DbType.Int32));
                        command.Parameters.Add(new SQLiteParameter(@"@speed", DbType.Int32));
                        command.Parameters.Add(new SQLiteParameter(@"@direction", DbType.String, 6));
                        command.Parameters.Add(new SQLiteParameter(@"@fontSize", DbType.Int32));
                        command.Parameters.Add(new SQLiteParameter(@"@fontFamily", DbType.String, 20));
                        command.Parameters.Add(new SQLiteParameter(@"@marqueeLength", DbType.String, 50));

                        command.Parameters[0].Value = guid;
                        command.Parameters[1].Value = type;
                        command.Parameters[2].Value = name;
                        command.Parameters[3].Value = text;
                        command.Parameters[4].Value = foreColor;
                        command.Parameters[5].Value = backColor;
                        // Each boolean flag becomes 1 or 0, the values the == 1 tests in
                        // GetMarquee expect.
                        command.Parameters[6].Value = isCommon == true ? 1 : 0;
                        command.Parameters[7].Value = isBold == true ? 1 : 0;
                        command.Parameters[8].Value = isItalic == true ? 1 : 0;
                        command.Parameters[9].Value = isStrikeThrough == true ? 1 : 0;
                        command.Parameters[10].Value = isUnderline == true ? 1 : 0;
                        command.Parameters[11].Value = speed;
                        command.Parameters[12].Value = direction;
                        command.Parameters[13].Value = fontSize;
                        command.Parameters[14].Value = fontFamily;
                        command.Parameters[15].Value = marqueeLength;

                        command.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [InsertMarquee] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Removes one marquee row by ID; playlist rows pointing to it are left in DSL_Playlist.
        /// </summary>
        public static int DeleteMarquee(string guid)
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("DELETE FROM DSL_Marquee WHERE MarqueeID='" + EscapeSql(guid) + "'") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [DeleteMarquee] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Sets FontSize from a quoted string. Integer affinity stores a numeric string such as 24
        /// as the integer 24, which GetMarquee reads with ReadInt.
        /// </summary>
        public static int UpdateMarqueeFontSize(string guid, string fontSize)
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("UPDATE DSL_Marquee SET FontSize='" + EscapeSql(fontSize) + "' WHERE MarqueeID='" + EscapeSql(guid) + "'") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [UpdateMarqueeFontSize] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Sets FontFamily. The escaping keeps a family name that contains an apostrophe from
        /// ending the SQL literal early.
        /// </summary>
        public static int UpdateMarqueeFontFamily(string guid, string fontFamily)
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("UPDATE DSL_Marquee SET FontFamily='" + EscapeSql(fontFamily) + "' WHERE MarqueeID='" + EscapeSql(guid) + "'") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [UpdateMarqueeFontFamily] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Sets Speed from a quoted string into an INTEGER column, read back with ReadInt.
        /// </summary>
        public static int UpdateMarqueeSpeed(string guid, string speed)
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("UPDATE DSL_Marquee SET Speed='" + EscapeSql(speed) + "' WHERE MarqueeID='" + EscapeSql(guid) + "'") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [UpdateMarqueeSpeed] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Sets Direction, a column declared VARCHAR(6), from the escaped string.
        /// </summary>
        public static int UpdateMarqueeDirection(string guid, string direction)
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("UPDATE DSL_Marquee SET Direction='" + EscapeSql(direction) + "' WHERE MarqueeID='" + EscapeSql(guid) + "'") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [UpdateMarqueeDirection] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Sets Text through a parameter instead of escaped SQL text, so text containing quotes or
        /// line breaks goes in unchanged.
        /// </summary>
        public static int UpdateMarqueeText(string guid, string text)
        {
            lock (c_accessLock)
            {
                try
                {
                    using (SQLiteCommand command = new SQLiteCommand(c_wrapper.m_connection))
                    {
                        command.CommandText = "UPDATE DSL_Marquee SET Text=@text WHERE MarqueeID=@guid";
                        command.Parameters.Add(new SQLiteParameter(@"@text", DbType.String));
                        command.Parameters.Add(new SQLiteParameter(@"@guid", DbType.String, 36));

                        command.Parameters[0].Value = text;
                        command.Parameters[1].Value = guid;

                        command.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [UpdateMarqueeText] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Makes the plain style the marquee's only style: IsCommon becomes 1 and the four other
        /// flags 0. Each CheckMarqueeIs method writes all five flags in one UPDATE, so after any of
        /// them exactly one flag is 1.
        /// </summary>
        public static int CheckMarqueeIsCommon(string guid)
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("UPDATE DSL_Marquee SET IsCommon='1',IsBold='0',IsItalic='0',IsStrikeThrough='0',IsUnderline='0' WHERE MarqueeID='" + EscapeSql(guid) + "'") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [CheckMarqueeIsCommon] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Same five-flag write as CheckMarqueeIsCommon, with only IsBold at 1; these methods
        /// cannot leave a marquee both bold and italic.
        /// </summary>
        public static int CheckMarqueeIsBold(string guid)
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("UPDATE DSL_Marquee SET IsCommon='0',IsBold='1',IsItalic='0',IsStrikeThrough='0',IsUnderline='0' WHERE MarqueeID='" + EscapeSql(guid) + "'") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [CheckMarqueeIsBold] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Five-flag write with only IsItalic at 1.
        /// </summary>
        public static int CheckMarqueeIsItalic(string guid)
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("UPDATE DSL_Marquee SET IsCommon='0',IsBold='0',IsItalic='1',IsStrikeThrough='0',IsUnderline='0' WHERE MarqueeID='" + EscapeSql(guid) + "'") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [CheckMarqueeIsItalic] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Five-flag write with only IsStrikeThrough at 1.
        /// </summary>
        public static int CheckMarqueeIsStrikeThrough(string guid)
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("UPDATE DSL_Marquee SET IsCommon='0',IsBold='0',IsItalic='0',IsStrikeThrough='1',IsUnderline='0' WHERE MarqueeID='" + EscapeSql(guid) + "'") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [CheckMarqueeIsStrikeThrough] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Five-flag write with only IsUnderline at 1; the column is declared IsUnderLine, which
        /// SQLite matches regardless of case.
        /// </summary>
        public static int CheckMarqueeIsUnderline(string guid)
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("UPDATE DSL_Marquee SET IsCommon='0',IsBold='0',IsItalic='0',IsStrikeThrough='0',IsUnderline='1' WHERE MarqueeID='" + EscapeSql(guid) + "'") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [CheckMarqueeIsUnderline] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Stores the colour string as given. SQLite does not enforce the declared VARCHAR(20)
        /// length, so longer strings are kept whole.
        /// </summary>
        public static int UpdateMarqueeForeColor(string guid, string foreColor)
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("UPDATE DSL_Marquee SET ForeColor='" + EscapeSql(foreColor) + "' WHERE MarqueeID='" + EscapeSql(guid) + "'") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [UpdateMarqueeForeColor] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Stores the background colour string in the same way as UpdateMarqueeForeColor.
        /// </summary>
        public static int UpdateMarqueeBackColor(string guid, string backColor)
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("UPDATE DSL_Marquee SET BackColor='" + EscapeSql(backColor) + "' WHERE MarqueeID='" + EscapeSql(guid) + "'") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [UpdateMarqueeBackColor] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Sets MarqueeLength, the value that GetMaxDuration sums over a zone's marquee playlist
        /// rows.
        /// </summary>
        public static int UpdateMarqueeLength(string guid, string marqueeLength)
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("UPDATE DSL_Marquee SET MarqueeLength='" + EscapeSql(marqueeLength) + "' WHERE MarqueeID='" + EscapeSql(guid) + "'") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [UpdateMarqueeLength] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }
        #endregion

        #region Zone Table
        /// <summary>
        /// Fills zoneItems with every zone linked to the screen through DSL_Layout. A null list is
        /// created; an existing list is emptied first and again on failure, so the caller never
        /// sees rows from an earlier call. A ScreenID/ZoneID pair stored twice in DSL_Layout yields
        /// that zone twice. With no ORDER BY, rows come in no set order.
        /// </summary>
        public static int GetZonesByScreenID(string guid, ref List<ZoneItem> zoneItems)
        {
            lock (c_accessLock)
            {
                if (zoneItems == null)
                {
                    zoneItems = new List<ZoneItem>();
                }
                else
                {
                    zoneItems.Clear();
                }

                try
                {
                    // The comma join with l.ZoneID=z.ZoneID works as an inner join, so layout rows
                    // whose zone is missing drop out. X, Y, W and H are the aliases that the reads
                    // below use.
                    if (c_wrapper.ExecuteQuery("SELECT z.ZoneID AS ZoneID,z.ZoneName AS ZoneName,z.LeftX AS X,z.TopY AS Y,z.Width AS W,z.Height AS H,z.IsMute AS IsMute,z.IsStretched AS IsStretched FROM DSL_Layout l, DSL_Zone z WHERE l.ScreenID='" + EscapeSql(guid) + "' AND l.ZoneID=z.ZoneID") != 0)
                    {
                        zoneItems.Clear();
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    zoneItems.Clear();
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [GetZonesByScreenID] {0}", e.Message);
                    return -1;
                }

                ZoneItem item;
                // One ZoneItem per result row; zero rows leave the list empty and still return 0.
                while (c_wrapper.Read())
                {
                    item = new ZoneItem();

                    item.ID = c_wrapper.ReadString("ZoneID");
                    item.ZoneName = c_wrapper.ReadString("ZoneName");
                    item.Left = c_wrapper.ReadInt("X");
                    item.Top = c_wrapper.ReadInt("Y");
                    item.Width = c_wrapper.ReadInt("W");
                    item.Height = c_wrapper.ReadInt("H");
                    item.IsMute = c_wrapper.ReadInt("IsMute") == 1 ? true : false;
                    item.IsStretched = c_wrapper.ReadInt("IsStretched") == 1 ? true : false;

                    zoneItems.Add(item);
                }

                c_wrapper.ClearReader();

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Totals a zone's playlist length: the sum of MarqueeLength over its marquee rows plus the
        /// sum of ContentLength over its other rows. Example: marquees of 10 and 20 plus one video
        /// of 30 give 60. guid is a ZoneID. On any failure it returns -1, and maxDuration keeps the
        /// caller's value because it is assigned only at the end.
        /// </summary>
        public static int GetMaxDuration(string guid, ref UInt64 maxDuration)
        {
            lock (c_accessLock)
            {
                // Both partial sums start at 0, so a query that yields no row leaves its part at
                // 0.
                UInt64 marqueeMax = 0;
                UInt64 clipMax = 0;

                //取出Marquee所組成最長的時間
                try
                {
                    // Playlist rows typed 'marquee' join to DSL_Marquee by ClipID. Each playlist
                    // row counts, so a marquee placed twice in the zone is added twice.
                    if (c_wrapper.ExecuteQuery("SELECT SUM(m.MarqueeLength) AS max FROM DSL_Playlist p, DSL_Marquee m WHERE p.ZoneID='" + EscapeSql(guid) + "' AND p.ClipID=m.MarqueeID AND p.Type='marquee'") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [GetMaxDuration] {0}", e.Message);
                    return -1;
                }

                if (c_wrapper.Read())
                {

                    marqueeMax = c_wrapper.ReadULong("max");


                }

                // The first reader is released before the wrapper runs the second query.
                c_wrapper.ClearReader();
                //取出檔案所組成最長的時間
                try
                {
                    // Every playlist Type other than 'marquee' counts as media and joins to
                    // DSL_Media; a ClipID with no media row adds nothing.
                    if (c_wrapper.ExecuteQuery("SELECT SUM(m.ContentLength) AS max FROM DSL_Playlist p, DSL_Media m WHERE p.ZoneID='" + EscapeSql(guid) + "' AND p.ClipID=m.MediaID AND p.Type!='marquee'") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [GetMaxDuration] {0}", e.Message);
                    return -1;
                }



                if (c_wrapper.Read())
                {

                    clipMax = c_wrapper.ReadULong("max");

                }

                // Releases the second reader; the two sums are then added into maxDuration.
                c_wrapper.ClearReader();



                //把兩者加總
                maxDuration = clipMax + marqueeMax;

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Adds a DSL_Zone row built from escaped, quoted strings. FLOAT affinity stores a numeric
        /// string such as 12.5 as a number. The zone appears under a screen only after InsertLayout
        /// links the two.
        /// </summary>
        public static int InsertZone(string guid, string zoneName, string left, string top, string width, string height,bool isMute,bool isStretched)
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("INSERT INTO DSL_Zone (ZoneID,ZoneName,LeftX,TopY,Width,Height,IsMute,IsStretched) " +
                        "VALUES ('" + EscapeSql(guid) + "','" + EscapeSql(zoneName) + "','" + EscapeSql(left) + "','" + EscapeSql(top) + "','" + EscapeSql(width) + "','" + EscapeSql(height) + "','" + (isMute == true ? "1" : "0") + "','" + (isStretched == true ? "1" : "0") + "')") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [InsertZone] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Removes the zone row only. DSL_Layout and DSL_Playlist rows with this ZoneID are not
        /// deleted here.
        /// </summary>
        public static int DeleteZone(string guid)
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("DELETE FROM DSL_Zone WHERE ZoneID='" + EscapeSql(guid) + "'") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [DeleteZone] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Updates the name, position and size through parameters typed Single. The overload below
        /// changes position and size only, and uses escaped SQL text instead.
        /// </summary>
        public static int UpdateZone(string guid, string zoneName, string left, string top, string width, string height)
        {
            lock (c_accessLock)
            {
                try
                {
                    using (SQLiteCommand command = new SQLiteCommand(c_wrapper.m_connection))
                    {
                        command.CommandText = "UPDATE DSL_Zone SET ZoneName=@zoneName,LeftX=@left,TopY=@top,Width=@width,Height=@height WHERE ZoneID=@guid";
                        command.Parameters.Add(new SQLiteParameter(@"@zoneName", DbType.String, 100));
                        command.Parameters.Add(new SQLiteParameter(@"@left", DbType.Single));
                        command.Parameters.Add(new SQLiteParameter(@"@top", DbType.Single));
                        command.Parameters.Add(new SQLiteParameter(@"@width", DbType.Single));
                        command.Parameters.Add(new SQLiteParameter(@"@height", DbType.Single));
                        command.Parameters.Add(new SQLiteParameter(@"@guid", DbType.String, 36));

                        command.Parameters[0].Value = zoneName;
                        command.Parameters[1].Value = left;
                        command.Parameters[2].Value = top;
                        command.Parameters[3].Value = width;
                        command.Parameters[4].Value = height;
                        command.Parameters[5].Value = guid;

                        command.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [UpdateZone] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Overload without a name: only LeftX, TopY, Width and Height change, each written as a
        /// quoted string.
        /// </summary>
        public static int UpdateZone(string guid, string left, string top, string width, string height)
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("UPDATE DSL_Zone SET LeftX='" + EscapeSql(left) + "',TopY='" + EscapeSql(top) + "',Width='" + EscapeSql(width) + "', Height='" + EscapeSql(height) + "' WHERE ZoneID='" + EscapeSql(guid) + "'") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [UpdateZone] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Sets IsMute to the literal 1 or 0 for one zone.
        /// </summary>
        public static int UpdateZoneIsMute(string guid, bool isMute)
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("UPDATE DSL_Zone SET IsMute='" + (isMute == true ? "1" : "0") + "' WHERE ZoneID='" + EscapeSql(guid) + "'") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [UpdateZoneIsMute] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Sets IsStretched to the literal 1 or 0 for one zone.
        /// </summary>
        public static int UpdateZoneIsStretched(string guid, bool isStretched)
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("UPDATE DSL_Zone SET IsStretched='" + (isStretched == true ? "1" : "0") + "' WHERE ZoneID='" + EscapeSql(guid) + "'") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [UpdateZoneIsStretched] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        #endregion

        #region Screen Table
        /// <summary>
        /// Loads every DSL_Screen row into screenItems, with no filter and no ORDER BY. A null list
        /// is created; an existing list is cleared first and again on failure.
        /// </summary>
        public static int GetScreens(ref List<ScreenItem> screenItems)
        {
            lock (c_accessLock)
            {
                if (screenItems == null)
                {
                    screenItems = new List<ScreenItem>();
                }
                else
                {
                    screenItems.Clear();
                }

                try
                {
                    if (c_wrapper.ExecuteQuery("SELECT ScreenID,Type,LayoutType,SubType,MonitorName,LeftX,TopY,Width,Height,AudioPath,IsBackgroundMusicOpened,IsPlayOut FROM DSL_Screen") != 0)
                    {
                        screenItems.Clear();
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    screenItems.Clear();
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [GetScreens] {0}", e.Message);
                    return -1;
                }

                ScreenItem item;
                while (c_wrapper.Read())
                {
                    item = new ScreenItem();

                    item.ID = c_wrapper.ReadString("ScreenID");
                    item.Type = c_wrapper.ReadString("Type");
                    item.Left = c_wrapper.ReadInt("LeftX");
                    item.Top = c_wrapper.ReadInt("TopY");
                    item.Width = c_wrapper.ReadInt("Width");
                    item.Height = c_wrapper.ReadInt("Height");
                    item.AudioPath = c_wrapper.ReadString("AudioPath");
                    item.LayoutType = c_wrapper.ReadInt("LayoutType");
                    item.SubType = c_wrapper.ReadInt("SubType");
                    // IsBackgroundMusicOpened and IsPlayOut are true only when stored as exactly
                    // 1.
                    item.IsBackgroundMusicOpened = c_wrapper.ReadInt("IsBackgroundMusicOpened") == 1 ? true : false;
                    item.IsPlayOut = c_wrapper.ReadInt("IsPlayOut") == 1 ? true : false;

                    screenItems.Add(item);
                }

                c_wrapper.ClearReader();

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Adds a DSL_Screen row through a parameterized command. IsPlayOut is left out, so it
        /// takes its default of 1. Position, size and layout codes arrive as strings bound to Int32
        /// parameters.
        /// </summary>
        public static int InsertScreen(string guid, string type, string monitorName, string left, string top, string width, string height, string audioPath, string layoutType, string subType, bool isBackgroundMusicOpened)
        {
            lock (c_accessLock)
            {
                try
                {
                    using (SQLiteCommand command = new SQLiteCommand(c_wrapper.m_connection))
                    {
                        command.CommandText = "INSERT INTO DSL_Screen (ScreenID,Type,MonitorName,LeftX,TopY,Width,Height,AudioPath,LayoutType,SubType,IsBackgroundMusicOpened) VALUES (@guid,@type,@monitorName,@left,@top,@width,@height,@audioPath,@layoutType,@subType,@isBackgroundMusicOpened)";
                        // Eleven parameters, filled by index below in this same Add order.
                        command.Parameters.Add(new SQLiteParameter(@"@guid", DbType.String, 36));
                        command.Parameters.Add(new SQLiteParameter(@"@type", DbType.String, 10));
                        command.Parameters.Add(new SQLiteParameter(@"@monitorName", DbType.String, 500));
                        command.Parameters.Add(new SQLiteParameter(@"@left", DbType.Int32));
                        command.Parameters.Add(new SQLiteParameter(@"@top", DbType.Int32));
                        command.Parameters.Add(new SQLiteParameter(@"@width", DbType.Int32));
                        command.Parameters.Add(new SQLiteParameter(@"@height", DbType.Int32));
                        command.Parameters.Add(new SQLiteParameter(@"@audioPath", DbType.String));
                        command.Parameters.Add(new SQLiteParameter(@"@layoutType", DbType.Int32));
                        command.Parameters.Add(new SQLiteParameter(@"@subType", DbType.Int32));
                        command.Parameters.Add(new SQLiteParameter(@"@isBackgroundMusicOpened", DbType.Int32));

                        command.Parameters[0].Value = guid;
                        command.Parameters[1].Value = type;
                        command.Parameters[2].Value = monitorName;
                        command.Parameters[3].Value = left;
                        command.Parameters[4].Value = top;
                        command.Parameters[5].Value = width;
                        command.Parameters[6].Value = height;
                        command.Parameters[7].Value = audioPath;
                        command.Parameters[8].Value = layoutType;
                        command.Parameters[9].Value = subType;
                        // The boolean becomes 1 or 0 for the flag column.
                        command.Parameters[10].Value = (isBackgroundMusicOpened == true ? 1 : 0);

                        command.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [InsertScreen] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Rewrites the type, monitor name, geometry, audio path and background-music flag of one
        /// screen. LayoutType, SubType and IsPlayOut are left alone; UpdateScreenLayout and
        /// UpdateScreenIsPlayOut set them.
        /// </summary>
        public static int UpdateScreen(string guid, string type, string monitorName, string left, string top, string width, string height, string audioPath, bool isBackgroundMusicOpened)
        {
            lock (c_accessLock)
            {
                try
                {
                    using (SQLiteCommand command = new SQLiteCommand(c_wrapper.m_connection))
                    {
                        command.CommandText = "UPDATE DSL_Screen SET Type=@type,MonitorName=@monitorName,LeftX=@left,TopY=@top,Width=@width,Height=@height,AudioPath=@audioPath,IsBackgroundMusicOpened=@isBackgroundMusicOpened WHERE ScreenID=@guid";
                        // @type has no size here, unlike the 10 given in InsertScreen; SQLite does
                        // not enforce VARCHAR(10) either way.
                        command.Parameters.Add(new SQLiteParameter(@"@type", DbType.String));
                        command.Parameters.Add(new SQLiteParameter(@"@monitorName", DbType.String, 500));
                        command.Parameters.Add(new SQLiteParameter(@"@left", DbType.Int32));
                        command.Parameters.Add(new SQLiteParameter(@"@top", DbType.Int32));
                        command.Parameters.Add(new SQLiteParameter(@"@width", DbType.Int32));
                        command.Parameters.Add(new SQLiteParameter(@"@height", DbType.Int32));
                        command.Parameters.Add(new SQLiteParameter(@"@audioPath", DbType.String));
                        command.Parameters.Add(new SQLiteParameter(@"@isBackgroundMusicOpened", DbType.Int32));
                        command.Parameters.Add(new SQLiteParameter(@"@guid", DbType.String, 36));

                        command.Parameters[0].Value = type;
                        command.Parameters[1].Value = monitorName;
                        command.Parameters[2].Value = left;
                        command.Parameters[3].Value = top;
                        command.Parameters[4].Value = width;
                        command.Parameters[5].Value = height;
                        command.Parameters[6].Value = audioPath;
                        command.Parameters[7].Value = (isBackgroundMusicOpened == true ? 1 : 0);
                        command.Parameters[8].Value = guid;

                        command.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [UpdateScreen] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Sets LayoutType and SubType together from quoted strings; both are INTEGER columns, so
        /// numeric strings are stored as integers.
        /// </summary>
        public static int UpdateScreenLayout(string guid, string layoutType, string subType)
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("UPDATE DSL_Screen SET LayoutType='" + EscapeSql(layoutType) + "',SubType='" + EscapeSql(subType) + "' WHERE ScreenID='" + EscapeSql(guid) + "'") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [UpdateScreenLayout] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Uses a parameter, so file paths containing apostrophes go in unchanged.
        /// </summary>
        public static int UpdateScreenAudioPath(string guid, string audioPath)
        {
            lock (c_accessLock)
            {
                try
                {
                    using (SQLiteCommand command = new SQLiteCommand(c_wrapper.m_connection))
                    {
                        command.CommandText = "UPDATE DSL_Screen SET AudioPath=@audioPath WHERE ScreenID=@guid";
                        command.Parameters.Add(new SQLiteParameter(@"@audioPath", DbType.String));
                        command.Parameters.Add(new SQLiteParameter(@"@guid", DbType.String, 36));

                        command.Parameters[0].Value = audioPath;
                        command.Parameters[1].Value = guid;

                        command.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [UpdateScreenAudioPath] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Sets IsBackgroundMusicOpened to the literal 1 or 0.
        /// </summary>
        public static int UpdateScreenIsBackgroundMusicOpened(string guid, bool isBackgroundMusicOpened)
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("UPDATE DSL_Screen SET IsBackgroundMusicOpened='" + (isBackgroundMusicOpened == true ? "1" : "0") + "' WHERE ScreenID='" + EscapeSql(guid) + "'") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [UpdateScreenIsBackgroundMusicOpened] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Sets IsPlayOut to the literal 1 or 0; InsertScreen leaves this column at its default of
        /// 1.
        /// </summary>
        public static int UpdateScreenIsPlayOut(string guid, bool isPlayOut)
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("UPDATE DSL_Screen SET IsPlayOut='" + (isPlayOut == true ? "1" : "0") + "' WHERE ScreenID='" + EscapeSql(guid) + "'") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [UpdateScreenIsPlayOut] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }
        #endregion

        #region Layout Table
        /// <summary>
        /// Links a zone to a screen. Nothing prevents linking the same pair twice;
        /// GetZonesByScreenID would then list the zone twice.
        /// </summary>
        public static int InsertLayout(string screenID, string zoneID)
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("INSERT INTO DSL_Layout (ScreenID,ZoneID) VALUES ('" + EscapeSql(screenID) + "','" + EscapeSql(zoneID) + "')") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [InsertLayout] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
            }

            // The success return sits after the lock block, which gives the same result as
            // returning inside it.
            return 0;
        }

        /// <summary>
        /// Removes every layout row for this screen/zone pair, duplicates included. The zone row
        /// itself stays in DSL_Zone.
        /// </summary>
        public static int DeleteLayout(string screenID, string zoneID)
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("DELETE FROM DSL_Layout WHERE ScreenID='" + EscapeSql(screenID) + "' AND ZoneID='" + EscapeSql(zoneID) + "'") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [DeleteLayout] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
            }

            return 0;
        }
        #endregion

        #region PlayList Table
        /// <summary>
        /// Fills playlistItems with the zone's clips sorted by Seq; rows with equal Seq come back
        /// in no set order. A null list is created, and an existing list is cleared before the
        /// query and again on failure.
        /// </summary>
        public static int GetPlaylistByZoneID(string guid, ref List<PlaylistItem> playlistItems)
        {
            lock (c_accessLock)
            {
                if (playlistItems == null)
                {
                    playlistItems = new List<PlaylistItem>();
                }
                else
                {
                    playlistItems.Clear();
                }

                try
                {
                    // ORDER BY Seq sets the play order here, so callers get the list already
                    // sorted.
                    if (c_wrapper.ExecuteQuery("SELECT ClipID,Type,Seq FROM DSL_Playlist WHERE ZoneID='" + EscapeSql(guid) + "' ORDER BY Seq") != 0)
                    {
                        playlistItems.Clear();
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    playlistItems.Clear();
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [GetPlaylistByZoneID] {0}", e.Message);
                    return -1;
                }


                PlaylistItem item;
                while (c_wrapper.Read())
                {
                    item = new PlaylistItem();
                    item.ClipID = c_wrapper.ReadString("ClipID");
                    item.Type = c_wrapper.ReadString("Type");
                    item.Seq = c_wrapper.ReadInt("Seq");

                    playlistItems.Add(item);
                }

                c_wrapper.ClearReader();

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Returns the largest Seq in the zone's playlist through max. max is reset to 0 first, so
        /// every failure path reports 0.
        /// </summary>
        public static int GetZoneMaxSeq(string zoneID, ref int max)
        {
            lock (c_accessLock)
            {
                max = 0;

                try
                {
                    if (c_wrapper.ExecuteQuery("SELECT MAX(Seq) AS M FROM DSL_Playlist WHERE ZoneID='" + EscapeSql(zoneID) + "'") != 0)
                    {
                        max = 0;

                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    max = 0;

                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [GetZoneMaxSeq] {0}", e.Message);
                    return -1;
                }

                if (c_wrapper.Read())
                {
                    max = c_wrapper.ReadInt("M");
                }

                c_wrapper.ClearReader();

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Adds one clip to a zone at position seq. seq is an int written with ToString, so it
        /// needs no escaping. Nothing keeps Seq values unique within a zone.
        /// </summary>
        public static int InsertPlaylist(string zoneID, string type, string clipID, int seq)
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("INSERT INTO DSL_Playlist (ZoneID,Type,ClipID,Seq) VALUES ('" + EscapeSql(zoneID) + "','" + EscapeSql(type) + "','" + EscapeSql(clipID) + "','" + seq.ToString() + "')") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [InsertPlaylist] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }

        }

        /// <summary>
        /// Moves a clip by setting its Seq. If the clip appears more than once in the zone, every
        /// such row gets the same Seq.
        /// </summary>
        public static int UpdatePlaylistSeq(string zoneID, string clipID, int seq)
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("UPDATE DSL_Playlist SET Seq='" + seq.ToString() + "' WHERE ZoneID='" + EscapeSql(zoneID) + "' AND ClipID='" + EscapeSql(clipID) + "'") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [UpdatePlaylistSeq] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Removes every row for this clip in this zone. No space is needed before AND: the closing
        /// quote ends the literal, and AND is read as the next token.
        /// </summary>
        public static int DeletePlaylist(string zoneID, string clipID)
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("DELETE FROM DSL_Playlist WHERE ZoneID='" + EscapeSql(zoneID) + "'AND ClipID='" + EscapeSql(clipID) + "'") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [DeletePlaylist] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }

        }

        /// <summary>
        /// Counts playlist rows, across all zones, that use clipID: a clip placed in two zones, or
        /// twice in one, gives 2. count starts at 0 and is set back to 0 on failure.
        /// </summary>
        public static int ClipExist(string clipID, ref int count)
        {
            lock (c_accessLock)
            {
                count = 0;

                try
                {
                    if (c_wrapper.ExecuteQuery("SELECT COUNT(ClipID) AS C FROM DSL_Playlist WHERE ClipID='" + EscapeSql(clipID) + "'") != 0)
                    {
                        count = 0;

                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    count = 0;

                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [ClipExist] {0}", e.Message);
                    return -1;
                }

                if (c_wrapper.Read())
                {
                    count = c_wrapper.ReadInt("C");
                }

                c_wrapper.ClearReader();

                c_isConnected = true;
                return 0;
            }

        }
        #endregion

        #region Template Table
        /// <summary>
        /// Reads the template value for a screen and Type. value is set to null first, so a missing
        /// row returns 0 with null, and a failure returns -1 with null.
        /// </summary>
        public static int GetTemplate(string screenID, string type, ref string value)
        {
            lock (c_accessLock)
            {
                value = null;

                try
                {
                    if (c_wrapper.ExecuteQuery("SELECT Value FROM DSL_Template WHERE ScreenID='" + EscapeSql(screenID) + "' AND Type='" + EscapeSql(type) + "'") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [GetTemplate] {0}", e.Message);
                    return -1;
                }

                if (c_wrapper.Read())
                {
                    value = c_wrapper.ReadString("Value");
                }

                c_wrapper.ClearReader();

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Adds a template value as escaped SQL text; an existing row with the same ScreenID and
        /// Type is not checked for.
        /// </summary>
        public static int InsertTemplate(string screenID, string type, string value)
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("INSERT INTO DSL_Template (ScreenID,Type,Value) VALUES ('" + EscapeSql(screenID) + "','" + EscapeSql(type) + "','" + EscapeSql(value) + "')") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [InsertTemplate] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Replaces the value of the rows that match this ScreenID and Type. When none match, no
        /// row is inserted.
        /// </summary>
        public static int UpdateTemplate(string screenID, string type, string value)
        {
            lock (c_accessLock)
            {
                try
                {
                    if (c_wrapper.ExecuteNonQuery("UPDATE DSL_Template SET Value='" + EscapeSql(value) + "' WHERE ScreenID='" + EscapeSql(screenID) + "' AND Type='" + EscapeSql(type) + "'") != 0)
                    {
                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [UpdateTemplate] {0}", e.Message);
                    return -1;
                }

                c_isConnected = true;
                return 0;
            }
        }

        /// <summary>
        /// Counts all template rows for the screen, whatever their Type. count stays 0 on failure.
        /// </summary>
        public static int TemplateExist(string screenID, ref int count)
        {
            lock (c_accessLock)
            {
                count = 0;

                try
                {
                    if (c_wrapper.ExecuteQuery("SELECT COUNT(Type) AS C FROM DSL_Template WHERE ScreenID='" + EscapeSql(screenID) + "'") != 0)
                    {
                        count = 0;

                        ErrorMessage = c_wrapper.ErrorMessage;
                        return -1;
                    }
                }
                catch (Exception e)
                {
                    count = 0;

                    c_isConnected = false;
                    ErrorMessage = string.Format(@"[DSLiteDatabaseAPI] [TemplateExist] {0}", e.Message);
                    return -1;
                }

                if (c_wrapper.Read())
                {
                    count = c_wrapper.ReadInt("C");
                }

                c_wrapper.ClearReader();

                c_isConnected = true;
                return 0;
            }
        }
        #endregion
    }
}
