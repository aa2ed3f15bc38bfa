/*
 * Expands %{name} placeholders in a template with the first value of that property on a directory
 * entry, optionally passing it through bracketed split and substring processors. SequentialReplace
 * drives the private Parser, which reads the input once and writes into an output builder it
 * shares with the caller; CollectProcessors turns bracket suffixes into a list of functions. The
 * parser keeps an expression's raw text in a buffer so that a malformed expression, and everything
 * after it, is copied out literally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.iOS.Interfaces
{
    public class VariableParser
    {
        /// <summary>
        /// A '%' not followed by '{' stays literal, so "%%{mail}" yields "%" and then the value.
        /// Example: with mail = "ab@cd", "id-%{mail[/@,0]}" becomes "id-ab". A missing or empty
        /// property becomes an empty string. After the first malformed expression the remaining
        /// input is copied unchanged and no later placeholder is expanded.
        /// </summary>
        public static string SequentialReplace(string input, SerializedDirectoryEntry userObj)
        {
            StringBuilder output = new StringBuilder();
            using (StringReader reader = new StringReader(input))
            {
                bool succeeded = true;

                // initialize parser
                Parser parser = new Parser(reader, output);

                // search for start of expression
                while (succeeded && !parser.EndOfStream)
                {
                    // collect everything until %
                    succeeded = parser.OutputUntil('%');

                    // verify that the next character is %
                    succeeded = succeeded && parser.ExpectNext('%');
                    // OutputUntil stopped just before a '%', which ExpectNext has now consumed
                    // into the buffer; only a following '{' opens an expression, leaving "%{"
                    // buffered.
                    if (succeeded && parser.CheckNextAndProceed('{'))
                    {
                        // Extract the property name
                        // Collected until either a ] or a }
                        succeeded = parser.EnqueueUntil(new[] { '[', '}' }, new[] { '{', ']' });

                        // The name ends before '[' or '}', neither consumed; hitting '{', ']' or
                        // the end first makes EnqueueUntil flush "%{" and the partial name to the
                        // output and fail.
                        if (succeeded)
                        {
                            // trim them to remove leading/trailing whitespace
                            string propertyName = parser.Dequeue().Trim();

                            string value;
                            List<string> values;
                            // Only the first entry of a multi-valued property is used; a missing
                            // key, null list or empty list all give an empty string.
                            if (userObj.Properties.TryGetValue(propertyName, out values) && values != null && values.Any())
                            {
                                value = values.First();
                            }
                            else
                            {
                                value = string.Empty;
                            }

                            // initialize the functors list
                            List<Func<string, string>> processors = new List<Func<string, string>>();

                            // look for a processor
                            if (CollectProcessors(parser, processors))
                            {
                                // start with the retrieved value
                                foreach (var processor in processors)
                                {
                                    // Processors run left to right, each on the previous result,
                                    // so [/@,0][2] splits first and then truncates.
                                    value = processor.Invoke(value);
                                }

                                // add it in if succeeded.
                                output.Append(value);
                            }
                            // otherwise abandon the %{ entirely
                            else
                            {
                                // Flushes the consumed expression text and copies the rest of the
                                // input literally; clearing succeeded ends the loop.
                                parser.OutputToEnd();
                                succeeded = false;
                            }

                            // reset
                            parser.Reset();
                            continue;
                        }
                        // if not, it's because we failed to enqueue and reached the end of the stream.
                        else
                        {
                            // output everything
                            parser.OutputToEnd();
                            // EnqueueUntil already flushed the partial expression and succeeded is
                            // false, so the loop ends after the rest is copied.
                            continue;
                        }
                    }
                    else if (succeeded)
                    {
                        // flush out whatever we have collected so far
                        parser.Flush();
                    }
                }
            }

            // return it back
            return output.ToString();
        }

        /// <summary>
        /// Parses zero or more bracketed processors up to the closing '}', adding one function per
        /// bracket and recursing for the next. Forms: [/c,n] splits on character c and takes token
        /// n; [s,l] takes up to l characters from index s; [l] takes the first l characters.
        /// Numbers must parse as non-negative ints; anything else returns false.
        /// </summary>
        private static bool CollectProcessors(Parser parser, List<Func<string, string>> processors)
        {
            // we're done
            if (parser.CheckNextAndProceed('}'))
            {
                return true;
            }

            if (parser.CheckNextAndProceed('['))
            {
                // split mode
                if (parser.CheckNextAndProceed('/'))
                {
                    // grab the first character we encounter
                    // and the index of the string
                    if (parser.EnqueueNext() && parser.ExpectNext(','))
                    {
                        // The one character read by EnqueueNext is the separator; any character,
                        // even ',' or ']', is accepted there.
                        string splitCharacter = parser.Dequeue();
                        if (parser.EnqueueUntil(new[] { ']' }, new[] { '%', '{', '}', '[' }))
                        {
                            int splitIndex;
                            if (parser.CheckNextAndProceed(']') &&
                                int.TryParse(parser.Dequeue(), out splitIndex) &&
                                splitIndex >= 0)
                            {
                                // Example: "a.b.c" with [/.,1] gives "b"; an index past the last
                                // token returns the input unchanged rather than empty.
                                processors.Add(s =>
                                {
                                    var tokens = s.Split(new[] { splitCharacter[0] });
                                    return tokens.Length > splitIndex ? tokens[splitIndex] : s;
                                });
                                // Recursion lets brackets chain, as in [/@,0][3]}; the chain
                                // succeeds only when it ends in '}'.
                                return CollectProcessors(parser, processors);
                            }
                        }
                    }
                }
                else if (parser.EnqueueUntil(new[] { ',', ']' }, new[] { '%', '{', '}' }))
                {
                    // .NET substring mode
                    if (parser.CheckNextAndProceed(','))
                    {
                        int startIndex;
                        int length;
                        if (int.TryParse(parser.Dequeue(), out startIndex) &&
                            startIndex >= 0 &&
                            parser.EnqueueUntil(new[] { ']' }, new[] { '%', '{', '}', '[' }) &&
                            parser.CheckNextAndProceed(']') &&
                            int.TryParse(parser.Dequeue(), out length) &&
                            length >= 0)
                        {
                            // Example: "abcdef" with [2,3] gives "cde" and [4,10] gives "ef", as
                            // the length is clipped to what remains.
                            processors.Add(s =>
                            {
                                if (s.Length > startIndex)
                                {
                                    int readLength = s.Length - startIndex;
                                    readLength = readLength > length ? length : readLength;
                                    return s.Substring(startIndex, readLength);
                                }
                                // A start index at or past the end returns the whole input, so
                                // [9,2] on "abcdef" gives "abcdef".
                                return s;
                            });
                            return CollectProcessors(parser, processors);
                        }
                    }
                    else if (parser.EnqueueUntil(new[] { ']' }, new[] { '%', '{', '}', '[', ',' }))
                    {
                        // only length provided, borrow from Powershell's substring approach that length becomes the 
                        // starting index
                        int length;
                        // The EnqueueUntil that failed to find ',' stopped before ']', so the call
                        // above collects nothing more and the queue still holds the single number,
                        // used as a length.
                        if (parser.CheckNextAndProceed(']') &&
                            int.TryParse(parser.Dequeue(), out length) &&
                            length >= 0)
                        {
                            // Keeps the first length characters: [3] on "abcdef" gives "abc", and
                            // a length beyond the input returns it whole.
                            processors.Add(s =>
                            {
                                int readLength = s.Length > length ? length : s.Length;
                                return s.Substring(0, readLength);
                            });
                            return CollectProcessors(parser, processors);
                        }
                    }
                }
            }

            // Processors already added stay in the list, but the caller drops them when this
            // returns false.
            return false;
        }


        /// <summary>
        /// Characters consumed while matching an expression go to m_buffer, so a failure can flush
        /// them verbatim; characters forming a name or number also go to m_queue, read back by
        /// Dequeue.
        /// </summary>
        private class Parser
        {
            private readonly StringReader m_reader;
            private readonly StringBuilder m_output;
            private readonly StringBuilder m_buffer;
            private readonly StringBuilder m_queue;

            public Parser(StringReader reader, StringBuilder output)
            {
                m_reader = reader;
                m_output = output;

                m_buffer = new StringBuilder();
                m_queue = new StringBuilder();

            }

            public bool EndOfStream
            {
                get
                {
                    return m_reader.Peek() < 0;
                }
            }

            /// <summary>
            /// A result of 0 or less, meaning end of input or a NUL character, fails without
            /// calling the predicate; with Read, a NUL is still consumed.
            /// </summary>
            private bool DoNext(Func<int> getFunc, Predicate<char> predicate)
            {
                var next = getFunc();
                if (next > 0)
                {
                    char c = Convert.ToChar(next);
                    return predicate(c);
                }
                return false;
            }

            /// <summary>
            /// Consumes the next char only when it equals expected, recording it in the buffer;
            /// otherwise the reader does not move.
            /// </summary>
            public bool CheckNextAndProceed(char expected)
            {
                return this.DoNext(() => this.m_reader.Peek(), (c) =>
                {
                    if (c == expected)
                    {
                        m_reader.Read();
                        m_buffer.Append(c);
                        return true;
                    }
                    return false;
                });
            }

            /// <summary>
            /// Always consumes one char into the buffer; on a mismatch the buffer, including that
            /// char, is flushed to the output.
            /// </summary>
            public bool ExpectNext(char expected)
            {
                return this.DoNext(() => this.m_reader.Read(), (c) =>
                {
                    m_buffer.Append(c);
                    if (c == expected)
                    {
                        return true;
                    }

                    this.Flush();
                    return false;
                });
            }

            /// <summary>
            /// Consumes any one char into both buffer and queue; fails only at end of input or on a
            /// NUL.
            /// </summary>
            public bool EnqueueNext()
            {
                return this.DoNext(() => this.m_reader.Read(), (c) =>
                {
                    m_buffer.Append(c);
                    m_queue.Append(c);
                    return true; // always return true
                });
            }

            /// <summary>
            /// Consumes chars, passing each to action, until the next is in expected (left unread
            /// unless isInclusive) or in terminators. Terminators are checked first, so a char in
            /// both sets stops the scan as a failure.
            /// </summary>
            private bool DoUntil(Action<char> action,
                IEnumerable<char> expected,
                IEnumerable<char> terminators = null,
                bool isInclusive = false)
            {
                if (terminators == null)
                {
                    terminators = Enumerable.Empty<char>();
                }

                while (!this.EndOfStream)
                {
                    char c = Convert.ToChar(m_reader.Peek());

                    // found a terminator, surrender.
                    if (terminators.Contains(c))
                    {
                        break;
                    }

                    if (expected.Contains(c))
                    {
                        if (isInclusive)
                        {
                            action(c);
                            m_reader.Read();
                        }

                        return true;
                    }
                    else
                    {
                        // otherwise, read and perform function
                        action(c);
                        m_reader.Read();
                    }
                }

                // This flush writes a half-read expression back out as literal text.
                this.Flush(); // auto flush if this point is reached
                return false;
            }

            public bool OutputUntil(char expected)
            {
                // Flushing first keeps pending buffered text ahead of the chars this call writes
                // straight to the output.
                this.Flush();
                return this.DoUntil((c) => m_output.Append(c), new[] { expected });
            }

            public bool OutputUntilInclusive(char expected)
            {
                this.Flush();
                return this.DoUntil((c) => m_output.Append(c), new[] { expected }, isInclusive: true);
            }

            public void OutputToEnd()
            {
                // NUL is the stop char, so copying ends at the end of input or just before a NUL.
                this.OutputUntil('\0');
            }

            public bool EnqueueUntil(
                IEnumerable<char> expected,
                IEnumerable<char> terminators = null)
            {
                return this.DoUntil(
                    (c) =>
                    {
                        m_buffer.Append(c);
                        m_queue.Append(c);
                    },
                    expected,
                    terminators);
            }

            /// <summary>
            /// The finally clears the queue only after the string is built, so the caller gets the
            /// full token.
            /// </summary>
            public string Dequeue()
            {
                try
                {
                    return m_queue.ToString();
                }
                finally
                {
                    m_queue.Clear();
                }
            }

            /// <summary>
            /// Drops buffered text without writing it; after a substitution this keeps the raw
            /// expression out of the output.
            /// </summary>
            public void Reset()
            {
                m_buffer.Clear();
                m_queue.Clear();
            }

            public void Flush()
            {
                // Writes buffered raw text to the output, then clears both buffer and queue
                // through Reset.
                m_output.Append(m_buffer.ToString());
                this.Reset();
            }
        }
    }
}
