extern alias gateway;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;
using System.Globalization;
using Zalmevik.Garratia;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Group = System.Text.RegularExpressions.Group;


namespace Zalmevik.DirectAudit.Common.Logic
{
  /// <summary>
  /// AQL's Intellisense.
  /// </summary>
  public class AqlIntelliSense
  {
    const string GROUP_LAST_FIELD = "lastfield";
    const string GROUP_LAST_FIELD_OP = "lastfieldop";
    /// <summary>
    /// The pattern is only used anchored with $, so backtracking still takes "&lt;=" or "&gt;="
    /// even though "&lt;" and "&gt;" come first in the alternation.
    /// </summary>
    const string FILTER_OP_PATTERN = @"(?:is\s+(?:not\s+)?(?:before|after|between|in|in_past))|=|!=|<|<=|>|>=";

    readonly static List<string> STRING_OP_LIST = new List<string>(new string[] { "=", "!=" });
    readonly static List<string> DATE_OP_LIST = new List<string>(new string[] { "is before", "is not before", 
    "is after", "is not after", "is between", "is not between", "is in", "is not in", "is in_past", "is not in_past"});

    /// <summary>
    /// Given a predicate factory's type, return its string operators.
    /// </summary>
    private IDictionary<Type, List<string>> m_operatorMap;
    /// <summary>
    /// Given the field name and operator, return the operands.
    /// </summary>
    private IDictionary<KeyValuePair<string, string>, List<string>> m_operandMap;

    /// <summary>
    /// Object for plugin loader.
    /// We avoid duplicated object-creations by instantiating it lazily.
    /// </summary>
    private gateway::Zalmevik.DirectAudit.GatewayDatabase.Query.Plugins m_plugins;

    /// <summary>
    /// Get the instance of the plugin loader.
    /// </summary>
    private gateway::Zalmevik.DirectAudit.GatewayDatabase.Query.Plugins PluginLoader
    {
      // Lazy creation, so every helper below shares one loader instance.
      get
      {
        if (m_plugins == null)
        {
          m_plugins = new Plugins();
        }
        return m_plugins;
      }
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    public AqlIntelliSense()
    {
      // populate the operator map
      {
        // GetPredicateOperators returns the first entry whose key type the factory is an instance
        // of. A factory type matching no key gets an empty operator list.
        m_operatorMap = new Dictionary<Type, List<string>>();
        m_operatorMap.Add(typeof(StringPredicateFactory), STRING_OP_LIST);
        m_operatorMap.Add(typeof(DateTimePredicateFactory), DATE_OP_LIST);
      }
      // populate the operand map
      {
        m_operandMap = new Dictionary<KeyValuePair<string, string>, List<string>>();
        // Keys are the exact field and operator strings as captured, so "is in" with one space
        // matches but "is  in" does not. Any pair not listed here gets no operands.
        m_operandMap.Add(new KeyValuePair<string, string>("time", "is in"),
          new List<string>(AqlRules.PREDEFINED_TIME.Split('|')));
        m_operandMap.Add(new KeyValuePair<string, string>("time", "is not in"),
          new List<string>(AqlRules.PREDEFINED_TIME.Split('|')));
      }
      // populate all target types
      {
        // Built once per instance; target types added to the loader later are not seen. Used when
        // the query names no type, and to find which type owns a field.
        m_allTargetTypes = new List<TargetType>();
        foreach (string targetType in PluginLoader.GetTargetTypeKeys())
        {
          TargetType t = PluginLoader.CreateTargetType(targetType);
          m_allTargetTypes.Add(t);
        }
      }
    }

    /// <summary>
    /// Given the text from the user and the caret position, return the word
    /// before the caret (since auto-complete doesn't where the caret isn't
    /// pointing at the last entered word.
    /// </summary>
    /// <param name="text">the user input</param>
    /// <param name="caretPosition">the caret position</param>
    public AutoCompleteRet CompleteWord(string text, int caretPosition)
    {
      // split the text into: head part, target text and tail part 
      // caretPosition indicates the boundary of head part and tail part
      AutoCompleteRet ret = SplitPrefixAndWord(text, caretPosition);

      // WordEnd is inclusive and may be WordStart - 1 when the caret sits next to no word
      // character. With "type=" and caret 5 the span is (5, 4), so the length is 0 and the word
      // logged is empty.
      Log.Trace("word: '" + text.Substring(ret.WordStart, ret.WordEnd - ret.WordStart + 1) + "'");

      // extract the head part from text
      string prefix = text.Substring(0, ret.WordStart);

      // pattern: any spaces at beginning is not followed by any character
      string pattern = @"^\s*$";

      // build the regular expression from the pattern
      Regex regexp = new Regex(pattern);
      // match the regular expression to the text to determine 
      // if it matches the pattern or not
      Match match = regexp.Match(prefix);
      // An empty or all-whitespace prefix means the caret is at the start of a clause, so only
      // top-level keywords and predicate fields are offered.
      if (match.Success == true)
      {
        ret.Members.Add("type=");
        ret.Members.Add("groupby=");
        ret.Members.Add("orderby=");

        // get current entered types for predicates
        ((List<string>)ret.Members).AddRange(GetPredicatesByTargetType(text));
      }
      else
      {
        // Order matters: type and groupby headers are tried before the field patterns, since a
        // header keyword could also match FIELD_PATTERN.
        pattern = String.Format(CultureInfo.InvariantCulture, @"(?:{0})(?:=|:)\s*$", AqlRules.TYPE_HEADER_PATTERN);
        string pattern2 = String.Format(CultureInfo.InvariantCulture, @"(?:{0})\s*,\s*$", AqlRules.TYPE_PATTERN);
        regexp = new Regex(pattern);
        Regex regexp2 = new Regex(pattern2);
        match = regexp.Match(prefix);
        Match match2 = regexp2.Match(prefix);
        // "type= ..." or "type = ..." or "type: ..." or "type : ..." or 
        // "type= ...," or "type = ...," or "type: ...," or "type : ...,"
        if (match.Success == true || match2.Success == true)
        {
          // get all types
          ((List<string>)ret.Members).AddRange(GetAllTypes());
        }
        else
        {
          pattern = String.Format(CultureInfo.InvariantCulture, @"(?:{0})(?:=|:)\s*$", AqlRules.GROUPBY_HEADER_PATTERN);
          pattern2 = String.Format(CultureInfo.InvariantCulture, @"(?:{0})\s*,\s*$", AqlRules.GROUPBY_PATTERN);
          regexp = new Regex(pattern);
          regexp2 = new Regex(pattern2);
          match = regexp.Match(prefix);
          match2 = regexp2.Match(prefix);
          // "groupby= ..." or "groupby = ..." or "groupby: ..."  or "groupby : ..." or 
          // "groupby= ...," or "groupby = ...," or "groupby: ...,"  or "groupby : ...,"
          if (match.Success == true || match2.Success == true)
          {
            // get all groupbys
            ((List<string>)ret.Members).AddRange(GetGroupsByTargetType(text));
          }
          else
          {
            // A field directly at the end of the prefix means the operator is being typed, so
            // operators are offered.
            pattern = String.Format(CultureInfo.InvariantCulture, @"(?<{0}>{1})$", GROUP_LAST_FIELD, AqlRules.FIELD_PATTERN);
            regexp = new Regex(pattern);
            match = regexp.Match(prefix);
            // "field"
            if (match.Success == true)
            {
              // GROUP_LAST_FIELD
              Group lastField = match.Groups[GROUP_LAST_FIELD];
              if (lastField.Success)
              {
                ((List<string>)ret.Members).AddRange(GetPredicateOperators(lastField.Value));
              }
            }
            else
            {
              // Tried after the bare-field test; this matches a field already followed by an
              // operator, so operands are offered.
              pattern = String.Format(CultureInfo.InvariantCulture, @"(?<{0}>{1})\s*(?<{2}>{3})\s*$",
                GROUP_LAST_FIELD, AqlRules.FIELD_PATTERN, GROUP_LAST_FIELD_OP, FILTER_OP_PATTERN);
              regexp = new Regex(pattern);
              match = regexp.Match(prefix);
              // "field op"
              if (match.Success == true)
              {
                // GROUP_LAST_FIELD
                Group lastField = match.Groups[GROUP_LAST_FIELD];
                // GROUP_LAST_FIELD_OP
                Group lastOp = match.Groups[GROUP_LAST_FIELD_OP];
                if (lastField.Success == true && lastOp.Success == true)
                {
                  ((List<string>)ret.Members).AddRange(GetPredicateOperands(lastField.Value, lastOp.Value));
                }
              }
              else
              {
                // Last resort: a prefix that parses as a complete AQL clause gets field names and
                // the type/groupby keywords.
                pattern = AqlRules.AQL_PATTERN;
                regexp = new Regex(pattern);
                match = regexp.Match(prefix);

                if (match.Success == true)
                {
                  ((List<string>)ret.Members).AddRange(GetPredicatesByTargetType(text));
                  ret.Members.Add("type=");
                  ret.Members.Add("groupby=");
                }
              }
            }
          }
        }
      }

      // Callers get null, not an empty result, when nothing applies.
      if (ret.Members.Count <= 0)
      {
        return null;
      }
      return ret;
    }

    /// <summary>
    /// Given the text from the user and the caret position, return the word
    /// before the caret (since Intellisense doesn't where the caret isn't
    /// pointing at the last entered word), split it into prefix, target and postfix 
    /// parts - prefix and postfix will be accepted as is, target is a word user
    /// is looking for IntelliSense about.
    /// </summary>
    /// <param name="text">the user input</param>
    private static AutoCompleteRet SplitPrefixAndWord(string text, int caretPosition)
    {
      // caretPosition must be within 0..text.Length or indexing throws. Word characters are
      // letters, digits and '_' only.
      StringBuilder word = new StringBuilder(text.Length);

      // start position of current word
      int start;
      for (start = caretPosition - 1; start >= 0 && (Char.IsLetterOrDigit(text[start]) || text[start] == '_'); start--)
      {
        word.Insert(0, text[start]);
      }

      // end position of current word
      int end;
      for (end = caretPosition; end < text.Length && (Char.IsLetterOrDigit(text[end]) || text[end] == '_'); end++)
      {
        word.Append(text[end]);
      }

      // start and end both stepped one past the word, so they are pulled back in. Empty text with
      // caret 0 gives (0, -1).
      return new AutoCompleteRet(start + 1, end - 1);
    }

    /// <summary>
    /// List the words that may follow the text after the given character was typed.
    /// </summary>
    /// <param name="text">the user input</param>
    /// <param name="newCharacter">the character just typed</param>
    public IList<string> ListMembers(string text, char newCharacter)
    {
      List<string> list = null;

      // Only '=', ':', ',', ';' and whitespace trigger a list. Every other character returns null.
      if (newCharacter == '=' || newCharacter == ':')
      {
        list = IntelliSenseEqual(text);
      }
      else if (newCharacter == ',')
      {
        list = IntelliSenseComma(text);
      }
      else if (newCharacter == ';')
      {
        list = IntelliSenseSemicolon(text);
      }
      else if (Char.IsWhiteSpace(newCharacter))
      {
        list = IntelliSenseWhitespace(text);
      }

      if (list != null && list.Count > 0)
      {
        Log.Verbose("AQL IntelliSense list members: '{0}{1}' -> '{2}'", text, newCharacter, String.Join(",", list.ToArray()));
      }
      return list;
    }

    #region List Members

    /// <summary>
    /// Intellisense for '=', list all possible values, current val is ignored.
    /// </summary>
    private List<string> IntelliSenseEqual(string text)
    {
      List<string> list = null;

      // The typed character is not in text, so each header is matched at the very end of what
      // precedes it.
      string pattern1 = String.Format(CultureInfo.InvariantCulture, @"(?:{0})$", AqlRules.GROUPBY_HEADER_PATTERN);
      string pattern2 = String.Format(CultureInfo.InvariantCulture, @"(?:{0})$", AqlRules.TYPE_HEADER_PATTERN);
      string pattern3 = String.Format(CultureInfo.InvariantCulture, @"(?:{0})$", AqlRules.ORDERBY_HEADER_PATTERN);
      // new tries:
      // type=
      // type :
      // groupby=
      // groupby :
      // orderby=
      // orderby :
      Regex regex = new Regex(pattern1);
      Match match = regex.Match(text);
      // Tried in order groupby, type, orderby. The first match wins and the rest are not
      // evaluated.
      if (match.Success)
      {
        list = GetGroupsByTargetType(text);
      }
      else
      {
        Regex regex2 = new Regex(pattern2);
        Match match2 = regex2.Match(text);
        if (match2.Success)
        {
          list = GetAllTypes();
        }
        else
        {
          Regex regex3 = new Regex(pattern3);
          Match match3 = regex3.Match(text);
          if (match3.Success)
          {
            list = GetAllOrders();
          }
        }
      }

      return list;
    }

    /// <summary>
    /// Intellisense for ',', list all possible values, current val is ignored.
    /// entered ends with   type=[a-z]+,
    /// Entered ends with a field/op/val, so we should rewind until they type 
    /// whitespace and then offer them all types.
    /// </summary>
    private List<string> IntelliSenseComma(string text)
    {
      List<string> list = null;

      string pattern1 = String.Format(CultureInfo.InvariantCulture, @"(?:{0})\s*$", AqlRules.TYPE_PATTERN);
      string pattern2 = String.Format(CultureInfo.InvariantCulture, @"(?:{0})\s*$", AqlRules.GROUPBY_PATTERN);
      string pattern3 = String.Format(CultureInfo.InvariantCulture, @"(?:{0})\s*$", AqlRules.ORDERBY_PATTERN);
      Regex regex = new Regex(pattern1);
      Match match = regex.Match(text);
      // Type lists are checked before groupby and orderby lists, so a comma after a type value
      // always offers types.
      if (match.Success)
      {
        list = GetAllTypes();
      }
      else
      {
        Regex regex2 = new Regex(pattern2);
        Match match2 = regex2.Match(text);
        if (match2.Success)
        {
          list = GetGroupsByTargetType(text);
        }
        else
        {
          Regex regex3 = new Regex(pattern3);
          Match match3 = regex3.Match(text);
          if (match3.Success)
          {
            list = GetAllOrders();
          }
        }
      }

      return list;
    }

    /// <summary>
    /// Intellisense for ';', list all possible values, current val is ignored.
    /// Entered ends with a field/op/val;, so we should rewind until they type 
    /// whitespace and then offer them all types.
    /// </summary>
    private List<string> IntelliSenseSemicolon(string text)
    {
      List<string> list = null;

      string pattern1 = AqlRules.AQL_PATTERN;
      Regex regex1 = new Regex(pattern1);
      Match match1 = regex1.Match(text);
      if (match1.Success)
      {
        // GetPredicatesByTargetType always returns a new list, so appending the keywords cannot
        // alter shared state.
        list = GetPredicatesByTargetType(text);
        list.Add("type=");
        list.Add("groupby=");
        list.Add("orderby=");
      }

      return list;
    }

    /// <summary>
    /// Intellisense for ' ', list AND, OR if we're at the end of a
    ///  followed by a type=xyz or similar. If end is field
    ///  and/or field op val, list all fields.
    /// </summary>
    private List<string> IntelliSenseWhitespace(string text)
    {
      List<string> list = null;

      // field op
      string pattern1 = String.Format(CultureInfo.InvariantCulture, @"(?<{0}>{1})\s*(?<{2}>{3})$", 
        GROUP_LAST_FIELD, AqlRules.FIELD_PATTERN, GROUP_LAST_FIELD_OP, FILTER_OP_PATTERN);
      // field
      string pattern2 = String.Format(CultureInfo.InvariantCulture, @"(?<{0}>{1})$", 
        GROUP_LAST_FIELD, AqlRules.FIELD_PATTERN);

      // new tries:
      // type =
      // type  =
      // groupby =
      // groupby  =
      // orderby =
      // orderby  =
      // orderby < field >  <
      string pattern3 = String.Format(CultureInfo.InvariantCulture, @"(?:{0}=)$", AqlRules.GROUPBY_HEADER_PATTERN);
      string pattern4 = String.Format(CultureInfo.InvariantCulture, @"(?:{0}=)$", AqlRules.TYPE_HEADER_PATTERN);
      string pattern5 = String.Format(CultureInfo.InvariantCulture, @"(?:{0}=)$", AqlRules.ORDERBY_HEADER_PATTERN);
      string pattern6 = String.Format(CultureInfo.InstalledUICulture, @"{0}(=|:)\s*{1}", AqlRules.ORDERBY_HEADER_PATTERN, AqlRules.ID_PATTERN);

      // Type header is tried first, then groupby, orderby, an orderby column (ASC/DESC),
      // field+operator, and finally a bare field.
      Regex regex4 = new Regex(pattern4);
      Match match4 = regex4.Match(text);
      if (match4.Success)
      {
        list = GetAllTypes();
      }
      else
      {
        Regex regex3 = new Regex(pattern3);
        Match match3 = regex3.Match(text);

        if (match3.Success)
        {
          list = GetGroupsByTargetType(text);
        }
        else
        {
          Regex regex5 = new Regex(pattern5);
          Match match5 = regex5.Match(text);

          if (match5.Success)
          {
            list = GetAllOrders();
          }
          else
          {
            Regex regex6 = new Regex(pattern6);
            Match match6 = regex6.Match(text);

            if (match6.Success)
            {
              list = new List<string>();
              list.Add("ASC");
              list.Add("DESC");
            }
            else
            {
              Regex regex1 = new Regex(pattern1);
              Match match1 = regex1.Match(text);
              if (match1.Success)
              {
                // GROUP_LAST_FIELD
                Group lastField = match1.Groups[GROUP_LAST_FIELD];
                // GROUP_LAST_FIELD_OP
                Group lastOp = match1.Groups[GROUP_LAST_FIELD_OP];
                if (lastField.Success == true && lastOp.Success == true)
                {
                  // May return the list stored in m_operandMap itself; callers must not modify it.
                  list = GetPredicateOperands(lastField.Value, lastOp.Value);
                }
              }
              else
              {
                Regex regex2 = new Regex(pattern2);
                Match match2 = regex2.Match(text);
                if (match2.Success)
                {
                  // GROUP_LAST_FIELD
                  Group lastField = match2.Groups[GROUP_LAST_FIELD];
                  if (lastField.Success)
                  {
                    // Returns the shared static operator list itself; callers of ListMembers must
                    // not modify it.
                    list = GetPredicateOperators(lastField.Value);
                  }
                }
              }
            }
          }
        }
      }

      return list;
    }

    #endregion

    /// <summary>
    /// Get all target type keywords.
    /// </summary>
    private List<string> GetAllTypes()
    {
      List<string> result = new List<string>();
      result.AddRange(PluginLoader.GetTargetTypeKeys());

      return result;
    }

    /// <summary>
    /// Get all columns of subclass of OrderbyColumnFactory.
    /// </summary>
    private List<string> GetAllOrders()
    {
      List<string> result = new List<string>();
      result.AddRange(PluginLoader.GetOrderByKeys());

      return result;
    }

    /// <summary>
    /// Scrape the entered types from the Aql query text.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
    private static IList<string> GetCurrentlyEnteredTypes(string enteredAqlText)
    {
      IList<string> typeList = new List<string>();
      // Relies on TYPE_PATTERN defining a group named "type"; because the group sits in a repeated
      // alternation, every occurrence is kept in its captures.
      string pattern = String.Format(CultureInfo.InvariantCulture, @"^\s*(?:(?:{0})|.)+\s*$", AqlRules.TYPE_PATTERN);
      Regex regex = new Regex(pattern);
      Match match = regex.Match(enteredAqlText);
      if (match.Success)
      {
        CaptureCollection captures = match.Groups["type"].Captures;
        foreach (Capture capture in captures)
        {
          // Lowercased and de-duplicated, so the same type typed twice in different case counts
          // once.
          string type = capture.Value.ToLowerInvariant();
          if (!typeList.Contains(type))
          {
            typeList.Add(type);
          }
        }
      }
      return typeList;
    }

    /// <summary>
    /// Query object fields by target type(s).
    /// </summary>
    private List<string> GetGroupsByTargetType(string enteredAqlText)
    {
      IList<string> types = GetCurrentlyEnteredTypes(enteredAqlText);
      List<string> groupKeys = new List<string>();

      // record the number that each group appears in different target types
      IDictionary<string, int> tmpMap = new Dictionary<string, int>();

      // record the target type
      List<TargetType> targetTypes = new List<TargetType>();

      if (types != null && types.Count > 0)
      {
        foreach (string type in types)
        {
          // Unsupported types are skipped with a warning. If all of them fail, targetTypes is
          // empty and the result is empty.
          TargetType t = PluginLoader.CreateTargetType(type);

          if (t != null)
          {
            targetTypes.Add(t);
            continue;
          }

          Log.Warning("Target type {0} is not supported", type);
        }
      }
      else
      {
        // Shares the member list; it is only read below.
        targetTypes = m_allTargetTypes;
      }

      // find out target types or the only target type used
      foreach(TargetType t in targetTypes)
      {
        // find out all column keys in the target type
        foreach (string groupKey in PluginLoader.GetGroupFactoryKeys(t))
        {
          if (!tmpMap.ContainsKey(groupKey))
          {
            tmpMap.Add(groupKey, 1);
          }
          else
          {
            tmpMap[groupKey] += 1;
          }
        }
      }

      // keep only the column keys included by each target type
      foreach (KeyValuePair<string, int> item in tmpMap)
      {
        // Keeps only keys found in every target type. With two types, a key in both has count 2
        // and is kept, while a key in one has count 1 and is dropped.
        if (item.Value >= targetTypes.Count)
        {
          groupKeys.Add(item.Key);
        }
      }

      return groupKeys;
    }

    /// <summary>
    /// Query object fields by target type(s).
    /// </summary>
    private List<string> GetPredicatesByTargetType(string enteredAqlText)
    {
      IList<string> types = GetCurrentlyEnteredTypes(enteredAqlText);
      List<string> allColumnKeys = new List<string>();

      // record the target type
      List<TargetType> targetTypes = new List<TargetType>();

      if (types != null && types.Count > 0)
      {
        foreach (string type in types)
        {
          TargetType t = PluginLoader.CreateTargetType(type);

          if (t != null)
          {
            targetTypes.Add(t);
            continue;
          }

          Log.Warning("Target type {0} is not supported", type);
        }
      }
      else
      {
        targetTypes = m_allTargetTypes;
      }

      // find out target types or the only target type used
      foreach (TargetType t in targetTypes)
      {
        // find out all column keys in the target type
        foreach (string columnKey in PluginLoader.GetPredicateFactoryKeys(t))
        {
          // Union of all types' keys, in first-seen order, without duplicates.
          if (!allColumnKeys.Contains(columnKey))
          {
            allColumnKeys.Add(columnKey);
          }
        }
      }

      return allColumnKeys;
    }

    /// <summary>
    /// Given a column (field) return all possible operators for that column type.
    /// </summary>
    private List<string> GetPredicateOperators(string field)
    {
      List<string> list = new List<string>();

      PredicateFactory meta = null;

      // loop target type keys to find any target type contains given field
      foreach (TargetType t in m_allTargetTypes)
      {
        // The first target type that knows the field decides its factory, and therefore which
        // operators are offered.
        meta = PluginLoader.CreatePredicateFactory(t.Keyword, field);
        if (meta != null)
        {
          break;
        }
      }

      if (meta != null)
      {
        // find predicates list
        foreach (KeyValuePair<Type, List<string>> item in m_operatorMap)
        {
          if (item.Key.IsInstanceOfType(meta))
          {
            list = item.Value;
            break;
          }
        }
      }

      return list;
    }

    /// <summary>
    /// Given a column (field) and operator, return all possible operands for that column type.
    /// For the time being, date operands are contant.
    /// </summary>
    private List<string> GetPredicateOperands(string field, string op)
    {
      List<string> c;
      KeyValuePair<string, string> key = new KeyValuePair<string, string>(field, op);
      if (!m_operandMap.TryGetValue(key, out c))
      {
        // A missing pair yields a fresh empty list rather than null.
        c = new List<string>();
      }
      return c;
    }

    /// <summary>
    /// List of predefined target types.
    /// </summary>
    List<TargetType> m_allTargetTypes;
  }
}
