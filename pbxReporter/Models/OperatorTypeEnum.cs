/*
 * Two enums: three filter kinds (date, numeric, string) and And/Or.
 */
namespace pbxReporter.Models
{
    public enum TypeEnum
    {
        Datefilter,
        Numericfilter,
        Stringfilter
    }
    public enum Operator
    {
        And,
        Or
    }
}
