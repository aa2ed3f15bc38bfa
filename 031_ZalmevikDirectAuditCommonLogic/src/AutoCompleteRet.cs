using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;

namespace Zalmevik.DirectAudit.Common.Logic
{
  /// <summary>
  /// Auto completion result in detail, consist of member list and position which 
  /// can be applied for replacing operation.
  /// </summary>
  public class AutoCompleteRet
  {
    #region Member
    /// <summary>
    /// where the replace start from
    /// </summary>
    private int m_wordStart;
    /// <summary>
    /// where the replace end to 
    /// </summary>
    private int m_wordEnd;

    /// <summary>
    /// Word start position.
    /// </summary>
    public int WordStart
    {
      // Index of the first character of the word to replace.
      get { return m_wordStart; }
    }

    /// <summary>
    /// Word end position.
    /// </summary>
    public int WordEnd
    {
      // Inclusive index of the last character; WordStart - 1 when the word is empty.
      get { return m_wordEnd; }
    }
    #endregion

    #region Member
    /// <summary>
    ///  members list which will be displayed as auto completion item list
    /// </summary>
    List<string> m_members;
    #endregion

    #region Constructor
    /// <summary>
    /// Construct a Completion with default list of member.
    /// </summary>
    /// <param name="wordStart">Start of replacement text</param>
    /// <param name="wordEnd">End of replacement text</param>
    internal AutoCompleteRet(int wordStart, int wordEnd)
      : this(wordStart, wordEnd, new List<string>())
    {
    }

    /// <summary>
    /// Construct a Completion with specified list of members.
    /// </summary>
    /// <param name="wordStart">Start of replacement text</param>
    /// <param name="wordEnd">End of replacement text</param>
    /// <param name="members">Custom list of members</param>
    internal AutoCompleteRet(int wordStart, int wordEnd, List<string> members)
    {
      m_wordStart = wordStart;
      m_wordEnd = wordEnd;
      // The list is stored, not copied. Members exposes it for CompleteWord to fill.
      m_members = members;
    }
    #endregion

    #region Public Property
    /// <summary>
    /// Get the custom list of members for this completion.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", 
        Justification="Does it need to be covariant?")]
    public IList<string> Members
    {
      get { return m_members; }
    }
    #endregion

  }
}
