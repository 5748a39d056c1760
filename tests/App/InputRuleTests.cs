/*
 * Each row names one of Core's three input rules, gives a value and says whether that rule must
 * accept it; the rule name in the row picks which check runs.
 */
using Xunit;

namespace Tests.App
{
    [Collection("App")]
    public class InputRuleTests
    {
        [Theory]
        [InlineData("account", "frenbee_1", true)]
        [InlineData("account", "FRENBEE", true)]             // case is ignored
        [InlineData("account", "abc", false)]                // 4 to 16 characters
        [InlineData("account", "abcdefghijklmnopq", false)]
        [InlineData("account", "1abc", false)]               // a letter first
        [InlineData("email", "some.one+tag@mail.example.org", true)]
        [InlineData("email", "someone@example", false)]
        [InlineData("password", "pass word", true)]          // printable ASCII, spaces too
        [InlineData("password", "1234567", false)]           // 8 to 16 characters
        [InlineData("password", "12345678901234567", false)]
        [InlineData("password", "pässwort1", false)]
        [InlineData("password", "", false)]
        public void InputIsAcceptedOnlyWhenItMatchesItsPatternWhole(string rule, string value, bool valid)
        {
            // Any rule name other than account or email falls through to the password check, so a
            // misspelt rule name in a row would test the password rule.
            bool result = rule == "account" ? Core.IsValidAccountName(value)
                : rule == "email" ? Core.IsValidEmailAddress(value)
                : Core.IsValidPassword(value);
            Assert.Equal(valid, result);
        }
    }
}
