/*
 * Property bag for one announcement row; RecordingId and AllowSkip are nullable, while ReturnIvr
 * and Noanswer are signed bytes rather than bools.
 */
namespace pbxReporter.Data.Asterisk
{
    public class Announcement
    {
        public int AnnouncementId { get; set; }
        public string Description { get; set; }
        public int? RecordingId { get; set; }
        public int? AllowSkip { get; set; }
        public string PostDest { get; set; }
        public sbyte ReturnIvr { get; set; }
        public sbyte Noanswer { get; set; }
        public string RepeatMsg { get; set; }
    }
}
