/*
 * Checks that the burn-progress sink forwards sender and progress to its delegate and refuses a
 * null delegate, and that SerializeObject produces the expected JSON or null.
 */
using System;
using System.Text;
using IMAPI2;
using MelnoRix;
using MelnoRix.Entities;
using Xunit;

namespace Tests
{
    public class ModelTests
    {
        [Fact]
        public void BurnProgressReachesTheDelegate()
        {
            object seenSender = null, seenProgress = null;
            // Typing the sink as the events interface makes Update go through that interface.
            DWriteEngine2Events sink = new DWriteEngine2_SinkHelper((s, p) => { seenSender = s; seenProgress = p; });
            sink.Update("recorder", 42);
            Assert.Equal("recorder", seenSender);
            Assert.Equal(42, seenProgress);
            Assert.Throws<ArgumentNullException>(() => new DWriteEngine2_SinkHelper(null));
        }

        [Fact]
        public void SerializeObjectLeavesOutNullMembers()
        {
            var json = Encoding.UTF8.GetString(new DataAccess().SerializeObject(new UploadFileData { LinkId = 7, FileType = FileType.Study }));
            // Default value members such as LinkKind and IsUserFile still appear, while unset
            // nullable members do not.
            Assert.Equal("{\"LinkId\":7,\"LinkKind\":0,\"FileType\":83,\"IsUserFile\":false,\"SeriesImage\":false}", json);
            Assert.Null(new DataAccess().SerializeObject(null));
        }
    }
}
