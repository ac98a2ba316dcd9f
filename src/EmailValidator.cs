using System;
using System.Text.RegularExpressions;
using System.Globalization;

public class EmailValidator
{
  private bool invalid = false;

  /**
   * Requires: email is an email to be validated.
   * Modifies: None.
   * Effects:  Checks if email is a valid email address. If so, returns true.
             Otherwise, returns false.
   */
  public bool IsValidEmail(string email)
  {
    invalid = false;
    if (String.IsNullOrEmpty(email))
      return false;

    // Use IdnMapping class to convert Unicode domain names.
    email = Regex.Replace(email, @"(@)(.+)$", this.DomainMapper);
    if (invalid)
      return false;

    // Return true if email is in valid e-mail format.
    return Regex.IsMatch(email,
      @"^(?(" + "\"" + @")("+ "\"" + @"[^" + "\"" + @"]+?" + "\"" + @"@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
      @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9]{2,17}))$",
      RegexOptions.IgnoreCase);
  }

  /**
   * Requires: match is the domain to be mapped.
   * Modifies: None.
   * Effects:  Maps Unicode characters in the domain name into Punycode using the
               Punycode ACE prefix of xn--
   */
  private string DomainMapper(Match match)
  {
    // IdnMapping class with default property values.
    IdnMapping idn = new IdnMapping();

    string domainName = match.Groups[2].Value;
    try {
      domainName = idn.GetAscii(domainName);
    }
    catch (ArgumentException) {
      invalid = true;
    }
    return match.Groups[1].Value + domainName;
  }
}
