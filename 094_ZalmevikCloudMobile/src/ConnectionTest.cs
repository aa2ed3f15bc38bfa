/*
 * Merges adjacent connection-test results that share an Id into one result. Consecutive entries
 * with the same Id are folded pairwise: the highest Level wins, messages are joined line by line,
 * and exception lists are concatenated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zalmevik.Cloud.Tools.ConnectionTest;

namespace Zalmevik.Cloud.Mobile
{
    public class ConnectionTestRoutine
    {
        public bool? IsSuccess { get; set; }

        public string Name { get; set; }

        public string Result { get; set; }
    }

    public class ConnectionTestResult
    {
        public string Id { get; set; }

        public IEnumerable<string> Exceptions { get; set; }

        public ProgressLevel Level { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Only neighbouring results are merged, so ids A,A,B,A yield three results: A(merged), B,
        /// A. An empty input yields a single null.
        /// </summary>
        public static IEnumerable<ConnectionTestResult> Join(IEnumerable<ConnectionTestResult> results)
        {
            ConnectionTestResult last = null;
            foreach (var result in results)
            {
                if (last == null)
                {
                    last = result;
                }
                else
                {
                    if (result.Id == last.Id)
                    {
                        last = last.Join(result);
                    }
                    else
                    {
                        yield return last;
                        last = result;
                    }
                }
            }
            yield return last;
        }

        /// <summary>
        /// Builds a new result and leaves both inputs unchanged. Trim drops the trailing newline
        /// added by the second AppendLine.
        /// </summary>
        public ConnectionTestResult Join(ConnectionTestResult newResult)
        {
            return new ConnectionTestResult()
            {
                Id = this.Id,
                Level = newResult.Level > this.Level ? newResult.Level : this.Level,
                Message = new StringBuilder().AppendLine(this.Message).AppendLine(newResult.Message).ToString().Trim(),
                Exceptions = this.Exceptions.ConcatNullable(newResult.Exceptions)
            };
        }
    }
}
