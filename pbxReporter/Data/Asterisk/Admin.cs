/*
 * Holds one setting as a Variable and Value pair, both plain strings.
 */
namespace pbxReporter.Data.Asterisk
{
    public class Admin
    {
        public string Variable { get; set; }
        public string Value { get; set; }
    }
}
