using System;
using System.Text;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Static helpers for audit-trail parameter strings, where a backslash before a delimiter makes
    /// it part of the value instead of a separator.
    /// </summary>
    public class AuditTrailUtils
    {
        public const char PARAMETER_DELIMITER = ',';
        public const char PARAMETER_VALUE_DELIMITER = ';';
        public const char ESCAPE_CHAR = '\\';
        /// <summary>
        /// Limit used by the one-argument TruncateParameterValue; longer values are cut to 442
        /// chars plus "...", giving exactly 445.
        /// </summary>
        public const int MAX_PARAMETER_LENGTH = 445;

        public const string STR_NOTAVAILABLE = "N/A";

        /// <summary>
        /// Number of parameters from the string. Client, NetBIOS, MAC... etc.
        /// </summary>
        /// <param name="ParameterString"></param>
        /// <returns></returns>
        public static int NumberOfParameters(string ParameterString)
        {
            return NumberOfParameters(ParameterString, PARAMETER_DELIMITER);
        }

        /// <summary>
        /// Number of parameters from the string. Client, NetBIOS, MAC... etc.
        /// </summary>
        /// <param name="ParameterString"></param>
        /// <param name="separator"></param>
        /// <returns></returns>
        public static int NumberOfParameters(string ParameterString, char separator)
        {
            int num = 0;
            // Starts as a non-escape char so a delimiter at index 0 is counted as a separator.
            char prevChar = 'a';
            if (string.IsNullOrEmpty(ParameterString))
            {
                return 0;
            }

            for (int i = 0; i < ParameterString.Length; i++)
            {
                char c = ParameterString[i];
                // Check for Parameter Delimiter
                if (c == separator && prevChar != ESCAPE_CHAR)
                    num++;

                prevChar = c;
            }

            // Count is separators plus one, so "a,b" gives 2 and "a," also gives 2 (an empty last
            // item).
            num++;
            return num;
        }
        /// <summary>
        ///  Split the parameter string into parameter array using
        /// "," as the dilimiter. 
        /// </summary>
        /// <param name="parameter">input string from audit trails</param>
        /// <returns>array of parameters</returns>
        public static string[] splitString(string parameter)
        {
            return splitString(parameter, PARAMETER_DELIMITER);
        }

        /// <returns>split position. -1 when no more split characters</returns>
        private static int GetNextParamPos(string paramStr, char delimiter, int startPos)
        {
            int position = paramStr.IndexOf(delimiter, startPos);
            while (true)
            {
                // A delimiter preceded by the escape char is skipped; position 0 cannot be
                // escaped, so the check needs position > 0.
                if (position > 0 && paramStr[position-1] == ESCAPE_CHAR)
                {
                    startPos = position + 1;
                    position = paramStr.IndexOf(delimiter, startPos);
                }
                else 
                {
                    break;
                }
            }
            return position;
        }
            /// <summary>
        /// Split the parameter string into parameter array using
        /// the delimiter specified.
        /// </summary>
        /// <param name="parameter">input string from audit trails</param>
        /// <param name="delimiter"></param>
        /// <returns>array of parameters</returns>
        public static string[] splitString(string parameter, char delimiter)
        {
            // The array is sized from the unescaped delimiter count, so every slot starts as ""
            // and items never reached stay empty.
            int num = NumberOfParameters(parameter, delimiter);
            string[] result = new string[num];

            int pos = 0; //Position to start searching.
            int count = 0; //number of result string.
            // A null parameter throws here, outside the try block; NumberOfParameters returns 0
            // for null without throwing.
            int pMax = parameter.Length ;
            bool escapeQuote = false;
            for (int i = 0; i < num; i++)
                result[i] = "";


            try
            {
                while (pos < pMax)
                {
                    // Leading blanks and tabs of each item are skipped; trailing ones are removed
                    // with TrimEnd.
                    if (parameter[pos] == ' ' || parameter[pos] == '\t')
                    {
                        pos++;
                        continue;
                    }
                    string strRes;
                    int ind2;

                    // An unquoted item runs to the next unescaped delimiter; escape chars stay in
                    // the result and are not removed here.
                    if (parameter[pos] != '\'' && parameter[pos] != '"')
                    {
                        ind2 = GetNextParamPos(parameter, delimiter, pos);

                        if (ind2 == -1)
                        {
                            strRes = parameter.Substring(pos);
                        }
                        else
                        {
                            strRes = parameter.Substring(pos, ind2 - pos);
                        }
                        result[count] = strRes.TrimEnd();
                        count++;
                        if (ind2 == -1)
                            break;
                        else
                            pos = ind2 + 1;
                        continue;
                    } 
                    char quote;
           
                    // A quoted item opens with ' or " and closes at the same quote char; a doubled
                    // quote inside counts as a literal quote.
                    quote = parameter[pos++];
                    int postmp = pos;
                    string single_quote = new string(quote, 1);
                    string double_quote = new string(quote, 2);
                    strRes = null;
                    ind2 = 0;

                    // Find enclosed string to remove first and last quote   
                    while (postmp < pMax)
                    {
                        ind2 = parameter.IndexOf(quote, postmp);
                        if (ind2 == -1)
                        {
                            // No closing quote, just use it
                            strRes = parameter.Substring(pos);
                            break;
                        }
                        else if (ind2+1 < pMax && (parameter[ind2+1] == quote))
                        {
                            postmp = ind2 + 2;
                            escapeQuote = true;
                            continue;
                        }
                        else
                        {
                            // Found closing quote, remove quotes
                            strRes = parameter.Substring(pos, ind2 - pos);
                            break;
                        }
                    }
                    strRes = strRes.TrimEnd();
                    // escapeQuote is never reset, so after one item has a doubled quote, later
                    // quoted items get the same replacement too.
                    if (escapeQuote)
                        result[count++] = strRes.Replace(double_quote, single_quote);
                    else
                        result[count++] = strRes;

                    // When no closing quote is found, the rest was taken as the value and parsing
                    // ends.
                    pos = (ind2 == -1) ? pMax : ind2 + 1;

                    // We can use next delimiter now!
                    if (pos < pMax)
                    {
                        // Text between the closing quote and the next delimiter is dropped; this
                        // search does not skip escaped delimiters.
                        ind2 = parameter.IndexOf(delimiter, pos);
                        if (ind2 != -1)
                            pos = ind2 + 1;
                    }
                }

            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Number of parameter values in the string.
        /// </summary>
        /// <param name="ParameterString"></param>
        /// <param name="separator">"," or ";"</param>
        /// <returns></returns>
        public static int NumberOfParameterValues(string ParameterString, char separator)
        {
            int num = 0;
            
            if (string.IsNullOrEmpty(ParameterString))
            {
                return 0;
            }

            int len = ParameterString.Length;
            for (int i = 0; i < len; i++)
            {
                char c = ParameterString[i];
                // Check for Parameter Value Delimiter.
                // So separator characters can be stored in the parameter by using escape character.
                if (c == separator && !IsEscaped(ParameterString, i))
                    num++;
            }
            num++;
            return num;
        }

        /// <summary>
        /// True if the character at pos is preceded by an odd run of escape characters.
        /// </summary>
        private static bool IsEscaped(string s, int pos)
        {
            int n = 0;
            while (pos - n > 0 && s[pos - n - 1] == ESCAPE_CHAR)
                n++;
            return n % 2 == 1;
        }

        /// <summary>
        /// Split the parameter string into parameter array using delimiter specified.
        /// </summary>
        /// <param name="parameter">input string from audit trails</param>
        /// <param name="delimiter"></param>
        /// <returns>array of parameters</returns>
        public static string[] splitStringValues(string parameter, char delimiter)
        {
            int num = NumberOfParameterValues(parameter, delimiter);

            // First element may be null
            string[] result = new string[num];

            int pos = 0; //Position to start searching.
            int count = 0; //number of result string.
            int len = parameter.Length;
            StringBuilder sb = new StringBuilder();
            if (num == 1)
            {
                // With a single value only the escapes are undone: "a\;b" with ';' becomes "a;b".
                result[count] = parameter.Replace("\\\\", "\\").Replace(ESCAPE_CHAR + delimiter.ToString(), delimiter.ToString());
                return result;
            }

            // No Escape Char found
            if (parameter.IndexOf(ESCAPE_CHAR) < 0)
            {
                result = parameter.Split(delimiter);
                return result;
            }

            for (int i = 0; i < num; i++)
                result[i] = "";

            // An escaped delimiter adds its text, backslash included, to sb, and the text is
            // unescaped once the value is complete.
            while (pos < len && count <= num)
            {
                int ind = parameter.IndexOf(delimiter, pos);
                // A delimiter at index 0 has nothing before it and always splits.
                if (ind >= 0 && !IsEscaped(parameter, ind))
                {
                    // Cut string before the Delimiter.
                    string strRes = sb.Append(parameter.Substring(pos, ind - pos)).ToString().Replace("\\\\", "\\");
                    result[count++] = strRes.Replace(ESCAPE_CHAR + delimiter.ToString(), delimiter.ToString());
                    sb = new StringBuilder();
                    // A trailing delimiter ends the loop, and the last slot stays "".
                    if (ind == len - 1)
                        break;
                    else
                        pos = ind + 1;
                }
                else if (ind > 0 && IsEscaped(parameter, ind))
                {
                    sb.Append(parameter.Substring(pos, ind - pos + 1));
                    //check if the next character could have been escaped.
                    //if it is next is escaped
                    pos = ind + 1;
                }
                else
                {
                    // Last element
                    string strRes = sb.Append(parameter.Substring(pos, len - pos)).ToString().Replace("\\\\", "\\");
                    result[count++] = strRes.Replace(ESCAPE_CHAR + delimiter.ToString(), delimiter.ToString());
                    break;
                }
            }
            
            return result;
        }

        /// <summary>
        /// Truncate the parameter that exceed MAX_PARAMETER_LENGTH chars.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public static string TruncateParameterValue(string parameter)
        {
            if (string.IsNullOrEmpty(parameter))
            {
                return parameter;
            }
            else if (parameter.Length > MAX_PARAMETER_LENGTH)
            {
                // Cut to 442 chars so that adding "..." gives MAX_PARAMETER_LENGTH.
                return (parameter.Substring(0, MAX_PARAMETER_LENGTH - 3) + "...");
            }
            else
            {
                return parameter;
            }
        }

        /// <summary>
        /// An empty value falls back to defaultValue truncated to the same maxLength; a null or
        /// empty default returns value as it is. maxLength must be at least 3 or Substring throws.
        /// </summary>
        public static string TruncateParameterValue(string value, string defaultValue, int maxLength)
        {
            if (string.IsNullOrEmpty(value))
            {
                if (!string.IsNullOrEmpty(defaultValue))
                {
                    return TruncateParameterValue(defaultValue, null, maxLength);
                }
            }
            else if (value.Length > maxLength)
            {
                return (value.Substring(0, maxLength - 3) + "...");
            }

            return value;
        }
        #region Handle special characters in parameter string

        public static string FormatAStingParameter(string param)
        {
            /* 
             * \, -> ,
             * \; -> ;
             * \\ -> \
             */
            if (string.IsNullOrEmpty(param))
            {
                return param;
            }

            // Order matters: "\," and "\;" are unescaped before "\\" so that a backslash from "\\"
            // cannot start a new escape.
            return param.Replace("\\,", PARAMETER_DELIMITER.ToString()).Replace("\\" + PARAMETER_VALUE_DELIMITER, PARAMETER_VALUE_DELIMITER.ToString()).Replace("\\\\", "\\");
        }

        #endregion
    }
}
