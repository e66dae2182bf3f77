/*
 * Checks the time formatting and splitting helpers, the mapping from file extension to media type,
 * the digits-only number check, and two constants the editor sends to the player.
 */
using Misc;
using Utility;
using Xunit;

namespace DSLite.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void TimeStringsAndDsConvert()
        {
            Assert.Equal("00:00:00", TimeUtility.SecondsToTimeString(0));
            // 3725 seconds is 1 hour, 2 minutes and 5 seconds; SecondsToTimeString2 keeps all 62
            // minutes in its minute field.
            Assert.Equal("01:02:05", TimeUtility.SecondsToTimeString(3725));
            Assert.Equal("00:05", TimeUtility.SecondsToTimeString2(5));
            Assert.Equal("62:05", TimeUtility.SecondsToTimeString2(3725));

            double second = -1, minute = -1;
            // The -1 start values show that both ref arguments are overwritten: 125 gives 2
            // minutes and 5 seconds.
            TimeUtility.DsConvert(125, ref second, ref minute);
            Assert.Equal((5.0, 2.0), (second, minute));
            TimeUtility.DsConvert(59, ref second, ref minute);
            Assert.Equal((59.0, 0.0), (second, minute));
        }

        /// <summary>
        /// Upper-case extensions map like lower-case ones, and unlisted or missing extensions map
        /// to unknown.
        /// </summary>
        [Theory]
        [InlineData("clip.MP4", "video")]
        [InlineData("clip.wmv", "video")]
        [InlineData("clip.wm", "video")]
        [InlineData("clip.avi", "video")]
        [InlineData("clip.mpeg", "video")]
        [InlineData("photo.JPG", "image")]
        [InlineData("photo.png", "image")]
        [InlineData("photo.gif", "image")]
        [InlineData("photo.tif", "image")]
        [InlineData("notes.txt", "unknown")]
        [InlineData("noextension", "unknown")]
        public void FileNameToDsTypeByExtension(string name, string type)
        {
            Assert.Equal(type, FileUtility.FileNameToDsType(name));
        }

        [Fact]
        public void IsNumberTakesDigitsOnly()
        {
            Assert.True(FormatUtility.IsNumber("0123"));
            Assert.False(FormatUtility.IsNumber(""));
            Assert.False(FormatUtility.IsNumber("12a"));
            Assert.False(FormatUtility.IsNumber("-1"));
        }

        [Fact]
        public void EditorCommandsUseTheMessageThePlayerHandles()
        {
            // The text command code must equal WM_COPYDATA.
            Assert.Equal(WindowCommunicationUtility.WM_COPYDATA, (int)MessageCodeType.LPARAM_INFO_TEXT);
            Assert.Equal("marquee", ItemType.Marquee.ConvertToString());
        }
    }
}
