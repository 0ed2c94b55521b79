/*
 * Property bag for one user row; the extension bounds are strings and Sections stays raw bytes.
 */
namespace pbxReporter.Data.Asterisk
{
    public class Ampusers
    {
        public string Username { get; set; }
        public string PasswordSha1 { get; set; }
        public string ExtensionLow { get; set; }
        public string ExtensionHigh { get; set; }
        public string Deptname { get; set; }
        public byte[] Sections { get; set; }
    }
}
