/*
 * Turns integer bit flags into regex options for a stored pattern, then tests input, collects its
 * matches or rewrites it through static Regex calls. Every call passes the same pattern and
 * options.
 */
using System.Text.RegularExpressions;

namespace App.CertificateSelection {
  internal sealed class PatternMatcher {
    public PatternMatcher(string pattern) :
      this(pattern,
           0)
       { }

    private RegexOptions options = RegexOptions.None;

    private string pattern = "";
    public PatternMatcher(string pattern,
              int flags) {
      options = RegexOptions.None;
      // Bit 2 is read only when bit 1 is clear, so flags 3 gives Singleline alone and flags 6
      // gives Multiline plus IgnoreCase.
      var notSet = !((flags & 1) == 1);
      if (!notSet) {
        options |=
          RegexOptions.Singleline;
      }
      else {
        notSet = !((flags & 2) == 2);
        if (!notSet) {
          options |=
            RegexOptions.Multiline;
        }
      }

      notSet = !((flags & 4) == 4);
      if (!notSet) {
        options |=
          RegexOptions.IgnoreCase;
      }

      // CultureInvariant is added whatever the flags are.
      options |=
        RegexOptions.CultureInvariant;
      this.pattern = pattern;
    }

    public bool IsMatch(string input) {
      return Regex.IsMatch(input,
                           pattern,
                           options);
    }

    public RegexMatchSet Matches(string input) {
      return new RegexMatchSet(input,
                    Regex.Matches(input,
                                  pattern,
                                  options));
    }

    public static string
      Replace(string input,
        string pattern,
        string replacement) {
      // Uses flags 0, so CultureInvariant is the only option set.
      var matcher =
        new PatternMatcher(pattern);
      var matchSet =
        matcher.Matches(input);
      // When Q() is false, the input is returned unchanged.
      if (!matchSet.
            Q()) {
        return input;
      }

      return matchSet.a(replacement);
    }
  }
}
