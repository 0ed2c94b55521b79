namespace pbxReporter.Models
{
    /// <summary>
    /// An outcome that also carries the id of the record it made.
    /// </summary>
    public class PocoMsgId : PocoMsg
    {
        public int id { get; set; }
    }
}
