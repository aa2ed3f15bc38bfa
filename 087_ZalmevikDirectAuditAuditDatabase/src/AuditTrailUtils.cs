using System;
using System.Data.SqlTypes;
using System.Text;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class AuditTrailUtils
    {
        public const char PARAMETER_DELIMITER = ',';
        public const char PARAMETER_VALUE_DELIMITER = ';';
        public const char ESCAPE_CHAR = '\\';
        public const int MAX_PARAMETER_LENGTH = 445;

        public static Int32 NumberOfParameters( string ParameterString )
        {
            return NumberOfParameters( ParameterString, PARAMETER_DELIMITER );
        }

        /// <summary>
        /// Counts delimiter-separated parameters, where a delimiter preceded by the escape
        /// character does not split. For "a,b\,c" the result is 2. A non-empty string with no
        /// delimiter counts as 1.
        /// </summary>
        public static Int32 NumberOfParameters( string ParameterString, char separator )
        {
            int count          = 0;
            char ch;
            // Starts as a space so that a delimiter in the first position is counted.
            char previousChar  = ' ';

            // there are no parameters if it's null or empty
            if( string.IsNullOrEmpty( ParameterString ) )
            {
                return 0;
            }

            for( int i = 0; i < ParameterString.Length; i++ )
            {
                ch = ParameterString[ i ];

                if( ch == separator )
                {
                    if( previousChar != ESCAPE_CHAR )
                        ++count;
                }

                previousChar = ch;
            }

            // return 1 more to accommodate the fact that the last parameter
            // isn't followed by the ',' delimiter.
            return ( count + 1 );
        }

        /// <summary>
        /// Takes a string of comma seperated values of audit event parameters and
        /// splits it into a string array.  This method is the common class logic for reading
        /// this string format.
        /// </summary>
        public static String[] splitString( String parameter )
        {
            return splitString( parameter, PARAMETER_DELIMITER );
        }

        /// <summary>
        /// Finds the next delimiter at or after startPos that is not preceded by the escape
        /// character; returns -1 if none is found.
        /// </summary>
        private static int GetNextParamPos( string paramStr, char delimiter, int startPos )
        {
            int next = -1;
            while( true )
            {
                next = paramStr.IndexOf( delimiter, startPos );
                // A delimiter at position 0 has no preceding character and is always accepted.
                if(next < 0 || next == 0 || paramStr[ next - 1 ] != ESCAPE_CHAR)
                {
                    break;
                }
                startPos = next + 1;
            }
            return next;
        }

        /// <summary>
        /// Splits a parameter string into exactly NumberOfParameters entries. Leading spaces and
        /// tabs are skipped, trailing whitespace is trimmed, and values may be wrapped in single or
        /// double quotes, where a doubled quote stands for one literal quote. Escaped delimiters
        /// stay escaped in the output. Slots that are never filled stay empty strings.
        /// </summary>
        public static String[] splitString( String parameter, char delimiter )
        {
            int count       = NumberOfParameters( parameter, delimiter );
            string[] result = new string[ count ];
            int i           = 0;
            int index;
            int j           = 0;
            // Dereferences parameter before any guard, so a null argument throws here and never
            // reaches the try block.
            int length      = parameter.Length;
            string strValue;
            bool hasDoubleQuote = false;

            // Pre-fills every slot so that callers see "" rather than null for any value that is
            // not reached.
            for( int x = 0; x < count; x++ )
            {
                result[ x ] = "";
            }

            // Any exception during the scan is swallowed, and the values filled so far are still
            // returned.
            try
            {
                while( i < length )
                {
                    if( ( parameter[ i ] == ' ' ) || ( parameter[ i ] == '\t' ) )
                    {
                        i++;
                    }
                    else if( ( parameter[ i ] != '\'' ) && ( parameter[ i ] != '\"' ) )
                    {
                        // Normal value
                        index = GetNextParamPos( parameter, delimiter, i );
                        if( index == -1 )
                        {
                            strValue = parameter.Substring( i );
                        }
                        else
                        {
                            strValue = parameter.Substring( i, index - i );
                        }
                        // Only the end is trimmed here; leading whitespace was already skipped by
                        // the loop above.
                        result[ j ] = strValue.TrimEnd();
                        j++;
                        if( index == -1 )
                        {
                            break;
                        }

                        i = index + 1;
                    }
                    else
                    {
                        // Quoted value, set to end at next quote
                        char quoteChar = parameter[ i++ ];
                        int startPos   = i;

                        string singleQuote = new string( quoteChar, 1 );
                        string doubleQuote = new string( quoteChar, 2 );
                        strValue           = null;
                        index              = 0;

                        // Walks past doubled quotes until a lone closing quote is found. For
                        // 'it''s' the value read is it''s, which later becomes it's.
                        while( startPos < length )
                        {
                            index = parameter.IndexOf( quoteChar, startPos );

                            if( index == -1 )
                            {
                                // No end quote, so take the whole thing
                                strValue = parameter.Substring( i );
                                break;
                            }
                            else if( ( index + 1 < length ) && ( parameter[ index + 1 ] == quoteChar ) )
                            {
                                // Actual value has a quote, and is escaped with
                                // an additional quote
                                startPos       = index + 2;
                                hasDoubleQuote = true;
                            }
                            else
                            {
                                // We have a match
                                strValue = parameter.Substring( i, index - i );
                                break;
                            }
                        }

                        // Throws if the opening quote is the last character, because the loop
                        // never runs and strValue stays null; the catch then ends the split early.
                        strValue = strValue.TrimEnd();

                        // If we came across double quotes, change them to single
                        if( hasDoubleQuote )
                        {
                            result[ j ++ ] = strValue.Replace( doubleQuote, singleQuote );
                        }
                        else
                        {
                            result[ j ++ ] = strValue;
                        }

                        // Process rest of string
                        // find the next delimiter after processing the string
                        i = ( index == -1 ) ? length : index + 1;
                        if( i < length )
                        {
                            // Find next delimiter, and skip past it
                            index = parameter.IndexOf( delimiter, i );
                            if( index != -1 )
                            {
                                i = index + 1;
                            }
                        }
                    }
                }
            }
            catch( Exception )
            {
            }

            return result;
        }

        /// <summary>
        /// Returns the number of parameter values from a paramString passed
        /// in the audittrail.  Escape characters aren't counted.
        /// </summary>
        public static Int32 NumberOfParameterValues( string ParameterString, char separator )
        {
            int count = 0;

            // there are no parameters if it's null or empty
            if( string.IsNullOrEmpty( ParameterString ) )
            {
                return 0;
            }

            int length = ParameterString.Length;
            for( int i = 0; i < length; i++ )
            {
                char ch = ParameterString[ i ];

                if( ( ch == separator ) && !IsEscaped( ParameterString, i ) )
                {
                    ++count;
                }
            }

            // return 1 more to accommodate the fact that the last parameter value
            // isn't followed by the ',' delimiter.
            return ( count + 1 );
        }

        /// <summary>
        /// True if the character at pos is preceded by an odd run of escape characters.
        /// </summary>
        private static bool IsEscaped( string s, int pos )
        {
            int n = 0;
            while( ( pos - n > 0 ) && ( s[ pos - n - 1 ] == ESCAPE_CHAR ) )
            {
                n++;
            }
            return ( n % 2 ) == 1;
        }


        /// <summary>
        /// Splits a string of multiple parameter values, seperated
        /// by the supplied delimiter. Escaped delimiter are unescaped
        /// upon return.
        /// </summary>
        public static string[] splitStringValues( string parameter, char delimiter )
        {
            // Throws on a null parameter because Length is read on the next lines.
            int count              = NumberOfParameterValues( parameter, delimiter );
            string[] result        = new string[ count ];
            int resultIndex        = 0;
            int startIndex         = 0;
            int delimiterIndex     = 0;
            int length             = parameter.Length;
            StringBuilder tempStr  = new StringBuilder();

            // A single value only needs unescaping: "\\" becomes "\" first, then "\" followed by
            // the delimiter becomes the bare delimiter.
            if( count == 1 )
            {
                result[ resultIndex ] = parameter.Replace( "\\\\", ESCAPE_CHAR.ToString() );
                result[ resultIndex ] = result[ resultIndex ].Replace(ESCAPE_CHAR + delimiter.ToString(), delimiter.ToString());
            }
            else
            {	
                // if this isn't a multiple value column with escaped delimter, use the
                // built in split function.
                if( parameter.IndexOf( ESCAPE_CHAR ) < 0 )
                {
                    result = parameter.Split( delimiter );
                }
                else
                {
                    for( int j = 0; j < count; j++ )
                    {
                        result[ j ] = "";
                    }

                    string tempStrVal = null;
                    while( startIndex < length && resultIndex <= count )
                    {
                        delimiterIndex = parameter.IndexOf( delimiter, startIndex );
                        
                        // A delimiter at index 0 has nothing before it and always splits; when no
                        // delimiter is left, the last branch takes the rest as the final value.
                        if( ( delimiterIndex >= 0 ) && !IsEscaped( parameter, delimiterIndex ) )
                        {
                            tempStr = tempStr.Append( parameter.Substring( startIndex, delimiterIndex - startIndex ) );
                            tempStrVal = tempStr.ToString().Replace( "\\\\", ESCAPE_CHAR.ToString() );
                            result[ resultIndex++ ] = tempStrVal.Replace( ESCAPE_CHAR + delimiter.ToString(), delimiter.ToString() );
                            
                            // reset the string builder
                            tempStr = new StringBuilder();

                            // spot handle the string ending with a delimiter
                            if( delimiterIndex == ( length - 1 ) )
                            {
                                break;
                            }
                            startIndex = delimiterIndex + 1;
                        }
                        else if( ( delimiterIndex > 0 ) && IsEscaped( parameter, delimiterIndex ) )
                        {
                            // Keeps the escaped delimiter in the buffer and goes on scanning; it
                            // is unescaped once the whole value is complete.
                            tempStr.Append( parameter.Substring( startIndex, delimiterIndex - startIndex + 1 ) );
                            startIndex = delimiterIndex + 1;
                        }
                        else
                        {    //last one ends here
                            tempStr = tempStr.Append( parameter.Substring( startIndex, length - startIndex ) );
                            tempStrVal = tempStr.ToString().Replace( "\\\\", ESCAPE_CHAR.ToString() );
                            result[ resultIndex++ ] = tempStrVal.Replace( ESCAPE_CHAR + delimiter.ToString(), delimiter.ToString() );
                            break;
                        }
                    }
                }
            }

            return result;
        }

        // Returns the parameter value truncated at MAX_PARAMETER_LENGTH - 3 (for 3 characters)
        // with the ... string appended if the parameter value is longer than MAX_PARAMETER_LENGTH
        // characters.  Returns the parameter value unchanged if the length is <= MAX_PARAMETER_LENGTH.
        public static String TruncateParameterValue( String parameter )
        {
            if ( string.IsNullOrEmpty( parameter ) )
            {
                return parameter;
            }
            else if ( parameter.Length > MAX_PARAMETER_LENGTH ) 
            {
                // With MAX_PARAMETER_LENGTH 445, a 500-character value becomes its first 442
                // characters plus "...", for 445 characters in total.
                return parameter.Substring( 0, MAX_PARAMETER_LENGTH - 3 ) + "...";
            }

            return parameter;
        }

        // format a string to the correct database format
        public static String FormatAStingParameter( String param )
        {
            if ( string.IsNullOrEmpty( param ) )
            {
                return param;
            }

            string output = param
                .Replace(ESCAPE_CHAR + "" + PARAMETER_DELIMITER, PARAMETER_DELIMITER.ToString())
                .Replace(ESCAPE_CHAR + "" + PARAMETER_VALUE_DELIMITER, PARAMETER_VALUE_DELIMITER.ToString())
                .Replace(ESCAPE_CHAR + "" + ESCAPE_CHAR, ESCAPE_CHAR.ToString());

            return output;
        }
    }
}
