namespace pbxReporter.Models
{
    /// <summary>
    /// The outcome of an engine operation: valid tells whether it succeeded, msg says what happened.
    /// </summary>
    public class PocoMsg
    {
        public bool valid { get; set; }
        public string msg { get; set; }
    }
}
