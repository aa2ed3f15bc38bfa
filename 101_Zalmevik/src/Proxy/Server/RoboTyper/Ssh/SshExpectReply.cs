using Zalmevik.Proxy.NetIO;

namespace Zalmevik.Proxy.Server.RoboTyper.Ssh
{
	/// <summary>
	/// Wraps one Expect result. Only the matched index is captured, and the text properties are
	/// read live from the expector.
	/// </summary>
	public class SshExpectReply : IExpectReply
	{
		#region Public methods

		/// <summary>
		///     Constructor
		/// </summary>
		/// <param name="expect"></param>
		/// <param name="matched"></param>
		internal SshExpectReply(Expector2 expect, int matched)
		{
			m_expect = expect;
			m_matched = matched;
		}

		/// <summary>
		///     Get value of before
		/// </summary>
		public string Before
		{
			// Reflects the most recent Expect on the shared expector, which may be later than the
			// one that made this reply.
			get { return m_expect.Before; }
		}

		/// <summary>
		///     Get value of after
		/// </summary>
		public string After
		{
			get { return m_expect.After; }
		}

		/// <summary>
		///     Get value of match
		/// </summary>
		public string Match
		{
			get { return m_expect.Match; }
		}

		/// <summary>
		///     Get the index of matched expression
		/// </summary>
		public int MatchedExpression
		{
			get { return m_matched; }
		}

		#endregion

		#region Private fields

		/// <summary>
		///     The expect
		/// </summary>
		private readonly Expector2 m_expect;

		/// <summary>
		///     The match index
		/// </summary>
		private readonly int m_matched;

		#endregion
	}
}
